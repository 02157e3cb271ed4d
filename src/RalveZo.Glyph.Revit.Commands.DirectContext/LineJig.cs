using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.DirectContext3D.Dimensions;
using RalveZo.Revit.UI;

namespace RalveZo.Glyph.Revit.Commands.DirectContext
{
    /// <summary>
    /// The rubber-band line of a by-line dimension: from the picked base point to the mouse. Revit draws the line while the next point is
    /// picked; the jig reads the mouse when it is drawn and when it ends (at the second pick) and tells its container which elements the line crosses.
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
