using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.Dimensions;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Glyph.Revit.Commands.DirectContext3D.Dimensions;
using RalveZo.Revit.UI;

namespace RalveZo.Glyph.Revit.Commands.DirectContext
{
    /// <summary>
    /// The rubber-band line of a by-line dimension: from the picked base point to the mouse. Revit draws the line while the next point is
    /// picked; the jig reads the mouse when it is drawn and when it ends (at the second pick), tells its container which elements the line
    /// crosses, and shows the dimension those elements would get (the live dimension, made with the dimension settings).
    /// </summary>
    public class LineJig : IDisposable
    {
        private readonly UIApplication _uiApplication;

        public LineJig(UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
        }

        public ElementCurvesDC3DContainer ElementCurvesContainer { get; set; }
        public LineDrawingServer DrawingServer { get; } = new LineDrawingServer();
        public (Document, View, Element, List<int>, List<string>, int, DimStringTieCondition, WallLocationReference) DimensionSettings { get; set; }

        /// <summary>The preview dimension shown while picking, and the number of references it measures.</summary>
        public static (Dimension, int) LiveDimension { get; set; }

        public void DrawJig() => FollowMouse();

        public void Dispose() => FollowMouse();

        private void FollowMouse()
        {
            XYZ mouse = null;
            try
            {
                mouse = UIUtil.GetMousePoint(_uiApplication);
            }
            catch (Exception)
            {
                // No mouse to read: the line stays where it was.
            }
            if (mouse == null || DrawingServer.BasePoint == null || ElementCurvesContainer == null) return;
            DrawingServer.EndPoint = new XYZ(mouse.X, mouse.Y, DrawingServer.BasePoint.Z);
            ElementCurvesContainer.UpdateLine(DrawingServer.BasePoint, DrawingServer.EndPoint);
            ShowLiveDimension();
        }

        /// <summary>Replaces the live dimension by one over the elements the line now crosses, where they give two references or more.</summary>
        private void ShowLiveDimension()
        {
            var (doc, view, dimensionType, references, _, categoryId, tieCondition, wallLocationReference) = DimensionSettings;
            if (doc == null || view == null) return;
            DeleteLiveDimension(doc, LiveDimension.Item1);
            LiveDimension = (null, 0);
            var line = ElementCurvesDC3DContainer.LineAndElementsCrossingLine.Item1;
            if (line == null) return;
            var dimElements = DimensionViewsByCategoryCommand.GroupAndGetDimElements(view, categoryId);
            if (!dimElements.Any()) return;
            var referenceArray = DimReferencesHelper.GetDimElementReferences(view, new DimensionRefinery(line, dimElements), references, tieCondition, wallLocationReference, categoryId);
            if (referenceArray.Size < 2) return;
            using (var transaction = new Transaction(doc, "Live Dimension"))
            {
                transaction.Start();
                LiveDimension = (doc.Create.NewDimension(view, line, referenceArray, dimensionType as DimensionType), referenceArray.Size);
                transaction.Commit();
            }
        }

        public static void DeleteLiveDimension(Document doc, Dimension dimension)
        {
            if (dimension == null || !dimension.IsValidObject) return;
            using (var transaction = new Transaction(doc, "Delete Live Dimension"))
            {
                transaction.Start();
                doc.Delete(dimension.Id);
                transaction.Commit();
            }
        }
    }

    public class LineDrawingServer
    {
        public XYZ BasePoint { get; set; }
        public XYZ EndPoint { get; set; }
    }
}
