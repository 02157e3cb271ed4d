/*
 * Places a vertical dimension in a section view that measures a wall from its bottom face to its
 * top face. The overload without a side flag passes dimLeft as false, so the dimension sits on the
 * view's right side unless the caller asks for the left. When the document is already modifiable,
 * the dimension is created inside the caller's open transaction; otherwise the method opens and
 * commits its own.
 */
using System.Linq;

using Autodesk.Revit.DB;
using ThirdParty.Revit;

using RalveZo.Revit.Elements;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry;

namespace RalveZo.Revit.Annotations
{
    public static class DimensionCreation
    {
        public static Dimension DimensionWallHeight(Wall w, ViewSection v, DimensionType dimType, double dimOffset)
        {
            return DimensionWallHeight(w, v, dimType, dimOffset, false);
        }

        public static Dimension DimensionWallHeight(Wall w, ViewSection v, DimensionType dimType, double dimOffset, bool dimLeft)
        {
            Options opt = new Options
            {
                ComputeReferences = true,
                IncludeNonVisibleObjects = false,
                View = v
            };

            Solid s = WallUtil.GetWallSolid(w, opt);

            // A null solid makes the method return null without creating anything in the document.
            if (s != null)
            {
                Face topFace, bottomFace;
                WallUtil.GetTopAndBottomFacesOfWall(w, out topFace, out bottomFace);

                Reference topRef = topFace.Reference;
                Reference bottomRef = bottomFace.Reference;

                ReferenceArray ra = new ReferenceArray();
                // The bottom reference is appended before the top one.
                ra.Append(bottomRef);
                ra.Append(topRef);
                XYZ wallBorderDir = v.RightDirection;
                if (dimLeft)
                    wallBorderDir = XYZMath.FindLeftDirection(v.ViewDirection);

                // Example: with a wall length of 10 and a dimOffset of 2, the dimension line
                // passes 5 + 2 = 7 units from the centre of the bottom face along the chosen side
                // direction. The line runs parallel to the view's up direction.
                XYZ midPoint = bottomFace.Evaluate(FaceUtil.GetFaceCenter(bottomFace));
                XYZ origin = midPoint + wallBorderDir * (WallUtil.Length(w) / 2);
                XYZ offsetpoint = origin + wallBorderDir * dimOffset;
                Line dimLine = Line.CreateUnbound(offsetpoint, v.UpDirection);
                      
                Document doc = w.Document;

                Dimension dim = null;

                using (var trans = new Transaction(doc).SetErrorHandling())
                {
                    if (!doc.IsModifiable)
                        trans.Start("Dimension Wall Height");
                    dim = doc.Create.NewDimension(v, dimLine, ra, dimType);
                    if (trans.HasStarted())
                        trans.Commit();
                }

                return dim;
            }
            return null;
        }
    }
}
