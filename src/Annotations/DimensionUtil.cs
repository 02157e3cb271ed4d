/*
 * Helpers that create a dimension, list the document's dimension types and estimate a rectangular
 * box around a dimension segment's text.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Revit.Annotations
{
    public static class DimensionUtil
    {
        /// <summary>
        /// Creates a Dimension in the View that measures the picked References a Reference Array
        /// along the provided Dimension Line.
        /// </summary>
        public static void CreateDimensionString(View view, Line dimLine, ReferenceArray references)
        {
            Document doc = view.Document;
            // A modifiable document means a transaction is already open, so the method only starts
            // and commits its own transaction when none is active.
            bool createTransaction = !doc.IsModifiable;
            
            using (Transaction trans = new Transaction(doc,"Adding Dimensions").SetErrorHandling())
            {
                if (createTransaction)
                    trans.Start();

                doc.Create.NewDimension(view, dimLine, references);

                if (createTransaction)
                    trans.Commit();
            }
        }

        public static IList<DimensionType> GetAllDimensionTypes(Document doc)
        {
            FilteredElementCollector col = new FilteredElementCollector(doc);
            // Only element types are collected, so the list holds dimension styles rather than
            // placed dimensions.
            IList<DimensionType> dimTypes = col.OfClass(typeof(DimensionType)).WhereElementIsElementType().ToElements().Cast<DimensionType>().ToList();
            return dimTypes;
        }
        
        public static BoundingBoxXYZ GetDimensionSegmentBox(View v, DimensionSegment dimSeg, XYZ dimDir)
        {
            XYZ p1 = dimSeg.TextPosition;
            XYZ p0 = dimSeg.LeaderEndPosition;
            // dir0 lies in the view plane, perpendicular to the dimension direction. Width is the
            // distance from the text position to the leader end measured along dir0, and height is
            // that distance measured along dimDir. The box extends by width on both sides of the
            // text along dimDir and by twice height along dir0.
            XYZ dir0 = dimDir.CrossProduct(-v.ViewDirection);
            double width = p1.DistanceToAlongVector(p0, dir0);
            double height = p1.DistanceToAlongVector(p0, dimDir);
            XYZ min = p1 - dimDir * width;
            XYZ max = p1 + dimDir * width + dir0 * 2 * height;
            
            return new BoundingBoxXYZ { Min = min, Max = max };
        }
    }
}
