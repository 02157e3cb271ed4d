/*
 * Builds the bounding rectangle of a set of ViewItem rectangles on a sheet, with Y growing upward,
 * so the group's top-left is the smallest X paired with the largest Y. The constructor stores the
 * list and runs CalcCorners at once. Nothing recomputes the corners on its own, so CalcCorners
 * must be called again after items are moved or added. All corners are flat, with Z set to 0.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace RalveZo.Revit.Sheets.SheetPackElements
{
    public class ViewGroup
    {

        public List<ViewItem> ItemsInView;
        public XYZ CornerTopLeft { get; set; }
        public XYZ CornerTopRight { get; set; }
        public XYZ CornerBottomRight { get; set; }
        public XYZ CornerBottomLeft { get; set; }

        public ViewGroup(List<ViewItem> itemsInView)
        {
            ItemsInView = itemsInView;
            CalcCorners();
        }

        /// <summary>
        /// Only two corners are searched and the other two are built from them. For example,
        /// top-left (0.1, 2.0) and bottom-right (3.2, 0.4) give top-right (3.2, 2.0) and
        /// bottom-left (0.1, 0.4).
        /// </summary>
        public void CalcCorners()
        {
            CornerTopLeft = CalcTopLeftCorner();
            CornerBottomRight = CalcBottomRightCorner();
            CornerTopRight = new XYZ(CornerBottomRight.X, CornerTopLeft.Y, 0);
            CornerBottomLeft = new XYZ(CornerTopLeft.X, CornerBottomRight.Y, 0);
        }


        /// <summary>
        /// Starts from fixed bounds, then keeps the smallest top-left X and the largest top-left Y
        /// across all items. With an empty list the result stays at (1000, -1000).
        /// </summary>
        private XYZ CalcTopLeftCorner()
        {
            double currentX = 1000; //far right number
            double currentY = -1000; //far bottom number

            foreach (ViewItem item in ItemsInView)
            {
                if (item.CornerTopLeft.X < currentX) { currentX = item.CornerTopLeft.X; }
                if (item.CornerTopLeft.Y > currentY) { currentY = item.CornerTopLeft.Y; }
            }
            return new XYZ(currentX, currentY, 0);
        }

        private XYZ CalcBottomRightCorner()
        {
            double currentX = -1000; //far left number
            double currentY = 1000; //far top number

            foreach (ViewItem item in ItemsInView)
            {
                if (item.CornerBottomRight.X > currentX) { currentX = item.CornerBottomRight.X; }
                if (item.CornerBottomRight.Y < currentY) { currentY = item.CornerBottomRight.Y; }
            }
            return new XYZ(currentX, currentY, 0);
        }

        /// <summary>
        /// Draws the diagonal and the four edges as detail curves on the given sheet in one
        /// transaction. The colour is set on the first curve's style category, so it applies to
        /// that whole category rather than only to these lines.
        /// </summary>
        private void DebugDraw(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.View sheet)
        {
            using (Transaction t = Extensions.TransactionUtilities.SetErrorHandling(new Transaction(doc)))
            {
                t.Start("create test detail line");
                Line line1 = Line.CreateBound(CornerTopLeft, CornerBottomRight);
                Line line2 = Line.CreateBound(CornerTopLeft, CornerTopRight);
                Line line3 = Line.CreateBound(CornerTopRight, CornerBottomRight);
                Line line4 = Line.CreateBound(CornerBottomRight, CornerBottomLeft);
                Line line5 = Line.CreateBound(CornerBottomLeft, CornerTopLeft);
                DetailCurve curve1 = doc.Create.NewDetailCurve(sheet, line1);
                DetailCurve curve2 = doc.Create.NewDetailCurve(sheet, line2);
                DetailCurve curve3 = doc.Create.NewDetailCurve(sheet, line3);
                DetailCurve curve4 = doc.Create.NewDetailCurve(sheet, line4);
                DetailCurve curve5 = doc.Create.NewDetailCurve(sheet, line5);
                GraphicsStyle myLineStyle = (curve1.LineStyle as GraphicsStyle);
                myLineStyle.GraphicsStyleCategory.LineColor = new Color(250, 100, 10);
                t.Commit();
            }
        }
    }



}
