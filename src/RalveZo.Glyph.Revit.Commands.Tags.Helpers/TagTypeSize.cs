/*
 * Measures how far a tag type's graphics reach from the point the tag is placed at.
 * CreateTagTypeSize places a throwaway tag in the view, reads its bounding box there and rolls the
 * change back. The private constructor turns the box's two corners into a direction and a distance
 * from the point to each. The four static helpers give the midpoints of the sides of the box that
 * two corners span.
 */
using System;
using Autodesk.Revit.DB;

namespace RalveZo.Glyph.Revit.Commands.Tags.Helpers
{
    /// <summary>
    /// How far a tag of a type reaches from its placement point, measured on a tag made and undone in the view.
    /// </summary>
    public class TagTypeSize
    {
        private TagTypeSize(XYZ tagPoint, BoundingBoxXYZ box)
        {
            var toMax = box.Max - tagPoint;
            var toMin = box.Min - tagPoint;
            DirectionFromPointToBBmax = toMax.Normalize();
            DistanceFromPointToBBmax = toMax.GetLength();
            DirectionFromPointToBBmin = toMin.Normalize();
            DistanceFromPointToBBmin = toMin.GetLength();
        }

        public XYZ DirectionFromPointToBBmax { get; }
        public double DistanceFromPointToBBmax { get; }
        public XYZ DirectionFromPointToBBmin { get; }
        public double DistanceFromPointToBBmin { get; }

        public static TagTypeSize CreateTagTypeSize(View view, TagElement tagElement, Element tagType, XYZ tagPoint)
        {
            // Any missing input gives null instead of a size, so callers must handle a null
            // result.
            if (tagElement == null || tagType == null || tagPoint == null) return null;
            var doc = view.Document;
            var reference = tagElement.StoredReference ?? new Reference(tagElement.ElementBeingTagged);
            BoundingBoxXYZ box;
            // A SubTransaction can only start inside an open transaction. So when one is already
            // open the tag is made in a sub-transaction; otherwise a transaction of its own is
            // opened. Either way the rollback leaves the document as it was.
            if (doc.IsModifiable)
            {
                using (var sub = new SubTransaction(doc))
                {
                    sub.Start();
                    // The tag is made without a leader and with horizontal orientation, so the box
                    // covers the tag head alone.
                    box = IndependentTag.Create(doc, tagType.Id, view.Id, reference, false, Autodesk.Revit.DB.TagOrientation.Horizontal, tagPoint).get_BoundingBox(view);
                    sub.RollBack();
                }
            }
            else
            {
                using (var t = new Transaction(doc, "Measure tag"))
                {
                    t.Start();
                    box = IndependentTag.Create(doc, tagType.Id, view.Id, reference, false, Autodesk.Revit.DB.TagOrientation.Horizontal, tagPoint).get_BoundingBox(view);
                    t.RollBack();
                }
            }
            // When the view reports no box for the tag, no size is made and null is returned.
            return box == null ? null : new TagTypeSize(tagPoint, box);
        }

        /// <summary>
        /// Example: corners (0,0,0) and (4,2,0) give the left middle (0,1,0) and the top middle
        /// (2,2,0).
        /// </summary>
        public static XYZ GetLeftMiddlePoint(XYZ a, XYZ b) => new XYZ(Math.Min(a.X, b.X), (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);
        public static XYZ GetRightMiddlePoint(XYZ a, XYZ b) => new XYZ(Math.Max(a.X, b.X), (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);
        public static XYZ GetBottomMiddlePoint(XYZ a, XYZ b) => new XYZ((a.X + b.X) / 2, Math.Min(a.Y, b.Y), (a.Z + b.Z) / 2);
        public static XYZ GetTopMiddlePoint(XYZ a, XYZ b) => new XYZ((a.X + b.X) / 2, Math.Max(a.Y, b.Y), (a.Z + b.Z) / 2);
    }
}
