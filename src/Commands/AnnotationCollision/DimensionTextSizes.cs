/*
 * Pairs a Revit Dimension with a list of DimensionSegmentText entries and stores both references
 * as given; nothing checks that the list matches the dimension.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RalveZo.Glyph.Revit.Commands.AnnotationCollision
{
    public class DimensionTextSizes
    {
        public DimensionTextSizes(Dimension dimension, List<DimensionSegmentText> segmentTexts)
        {
            Dimension = dimension;
            SegmentTexts = segmentTexts;
        }
        public Dimension Dimension { get; set; }
        public List<DimensionSegmentText> SegmentTexts { get; set; }
    }
}
