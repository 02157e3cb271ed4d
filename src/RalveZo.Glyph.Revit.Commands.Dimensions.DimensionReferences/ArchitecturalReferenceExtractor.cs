/*
 * Gives the references a dimension string measures on architectural elements. Walls, doors and
 * windows, and railings are passed on to DimReferencesHelper. Rooms are handled here: for each
 * straight wall segment on the room's boundary that lies square to the string, the wall side face
 * nearest the room's point is taken. Each call returns one new ReferenceArray, filled in boundary
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.DimensionReferences
{
    public static class ArchitecturalReferenceExtractor
    {
        public static ReferenceArray GetWallDimensionReferences(View view, DimensionRefinery dimensionRefinery, List<int> references) =>
            DimReferencesHelper.GetWallDimensionReferences(view, dimensionRefinery, references);

        public static ReferenceArray GetDoorOrWindowReferences(View view, IList<DimElement> dimElements, Line dimensionLine, List<int> references) =>
            DimReferencesHelper.GetDoorOrWindowReferences(view, dimElements, dimensionLine, references);

        public static ReferenceArray GetRailingReferences(IList<DimElement> dimElements) => DimReferencesHelper.GetRailingReferences(dimElements);

        /// <summary>
        /// The room's inside faces that the string crosses: of each bounding wall square to the string, the side face nearer the room's point.
        /// </summary>
        public static ReferenceArray GetRoomReferences(View view, DimensionRefinery dimensionRefinery)
        {
            var refArray = new ReferenceArray();
            foreach (var dimElement in dimensionRefinery.ElementsBeingDimensioned)
            {
                if (!(dimElement.ModelElement.Element is Room room)) continue;
                // The refinery's own element point comes first; the room's location point is used
                // only when there is none.
                var center = dimElement.ElementPoint ?? (room.Location as LocationPoint)?.Point;
                // Boundary segments come as one list per closed loop; SelectMany flattens them, so
                // walls of inner loops count as well as the outer ones.
                foreach (var segment in room.GetBoundarySegments(new SpatialElementBoundaryOptions()).SelectMany(s => s))
                {
                    var curve = segment.GetCurve();
                    // Arcs and other curved segments are skipped, as are segments not square to
                    // the string, since only those give a face the string crosses.
                    if (!(curve is Line) || !curve.Direction().IsPerpendicular(dimensionRefinery.Line.Direction)) continue;
                    // Segments bounded by something other than a wall, such as a separation line,
                    // add nothing.
                    if (!(view.Document.GetElement(segment.ElementId) is Wall wall)) continue;
                    // Both shell sides are gathered and ordered by the point's distance from each
                    // face plane along its normal. For example, with the point 5 ft from the
                    // interior face and 5.5 ft from the exterior face of a 0.5 ft wall, the
                    // interior face wins. Non-planar faces drop out.
                    var face = new[] { ShellLayerType.Exterior, ShellLayerType.Interior }
                        .SelectMany(side => HostObjectUtils.GetSideFaces(wall, side))
                        .Select(r => (Reference: r, Face: wall.GetGeometryObjectFromReference(r) as PlanarFace))
                        .Where(f => f.Face != null)
                        .OrderBy(f => System.Math.Abs((center - f.Face.Origin).DotProduct(f.Face.FaceNormal)))
                        .FirstOrDefault();
                    // A wall with no planar side face gives a default tuple with a null reference
                    // and adds nothing.
                    if (face.Reference != null) refArray.Append(face.Reference);
                }
            }
            return refArray;
        }
    }
}
