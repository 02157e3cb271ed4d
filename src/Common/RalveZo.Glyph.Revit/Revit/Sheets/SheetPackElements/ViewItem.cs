/*
 * Models one rectangle placed on a sheet, usually a Revit view's footprint, as four corners in a
 * plane where Y grows upward and Z is 0. One pair of constructors takes the top-left and
 * bottom-right corners directly. The other derives all corners from one anchor corner plus the
 * view's sheet width and height. Each constructor ends by computing CenterPoint. GetCorner picks a
 * corner by AnchorPoint, and Draw and CreateLineStyle write to the Revit document inside their own
 * transactions.
 */
using Autodesk.Revit.DB;
using RalveZo.Common.Enums.Geometry;
using RalveZo.Common.Structs;
using RalveZo.Revit.Extensions;
using System;
using System.Linq;

namespace RalveZo.Revit.Sheets.SheetPackElements
{
    public class ViewItem
    {
        public XYZ CornerTopLeft { get; set; }
        public XYZ CornerTopRight { get; set; }
        public XYZ CornerBottomRight { get; set; }
        public XYZ CornerBottomLeft { get; set; }

        public XYZ CenterPoint { get; set; }
        public string Type { get; }
        public bool IsView { get { return View != null; } }
        public View View { get; }

        /// <summary>
        /// Width and Height are read from the corners on every access, so they follow later corner
        /// changes, and Abs keeps them positive whatever order the corners are in.
        /// </summary>
        public double Width { get { return Math.Abs(CornerTopRight.X - CornerTopLeft.X); } }
        public double Height { get { return Math.Abs(CornerTopLeft.Y - CornerBottomLeft.Y); } }


        /// <summary>
        /// Create a ViewItem object
        /// </summary>
        /// <param name="cornerTopLeft"></param>
        /// <param name="cornerBottomRight"></param>
        /// <param name="type">Denotes whether it's a view or keynote or whatever.  Pass in the word, none, if it's not important</param>
        public ViewItem(XYZ cornerTopLeft, XYZ cornerBottomRight, String type)
        {
            // Top-right takes bottom-right's X and top-left's Y, and bottom-left takes the
            // reverse.
            CornerTopLeft = cornerTopLeft;
            CornerBottomRight = cornerBottomRight;
            CornerTopRight = new XYZ(CornerBottomRight.X, CornerTopLeft.Y, 0);
            CornerBottomLeft = new XYZ(CornerTopLeft.X, CornerBottomRight.Y, 0);
            CalcCenterPoint();
            Type = type;


        }


        /// <summary>
        /// The anchor says which corner the given point is. The opposite corner is reached by
        /// adding or subtracting the view's sheet width and height, and the last two corners mix
        /// their X and Y. Example: TopLeft at (1, 2) with width 0.5 and height 0.3 gives
        /// bottom-right (1.5, 1.7), while BottomRight at the same point gives top-left (0.5, 2.3).
        /// Only the four corner anchors set the corners.
        /// </summary>
        public ViewItem(XY corner, View v, AnchorPoint ap)
        {
            View = v;
            Type = v.ViewType.ToString();
            double width = v.CalculateSheetWidth();
            double height = v.CalculateSheetHeight();

            switch (ap)
            {
                case AnchorPoint.TopLeft:
                    CornerTopLeft = new XYZ(corner.X, corner.Y, 0);
                    CornerBottomRight = new XYZ(CornerTopLeft.X + width, CornerTopLeft.Y - height, 0);
                    CornerTopRight = new XYZ(CornerBottomRight.X, CornerTopLeft.Y, 0);
                    CornerBottomLeft = new XYZ(CornerTopLeft.X, CornerBottomRight.Y, 0);
                    break;
                case AnchorPoint.TopRight:
                    CornerTopRight = new XYZ(corner.X, corner.Y, 0);
                    CornerBottomLeft = new XYZ(CornerTopRight.X - width, CornerTopRight.Y - height, 0);
                    CornerTopLeft = new XYZ(CornerBottomLeft.X, CornerTopRight.Y, 0);
                    CornerBottomRight = new XYZ(CornerTopRight.X, CornerBottomLeft.Y, 0);
                    break;
                case AnchorPoint.BottomLeft:
                    CornerBottomLeft = new XYZ(corner.X, corner.Y, 0);
                    CornerTopRight = new XYZ(CornerBottomLeft.X + width, CornerBottomLeft.Y + height, 0);
                    CornerBottomRight = new XYZ(CornerTopRight.X, CornerBottomLeft.Y, 0);
                    CornerTopLeft = new XYZ(CornerBottomLeft.X, CornerTopRight.Y, 0);
                    break;
                case AnchorPoint.BottomRight:
                    CornerBottomRight = new XYZ(corner.X, corner.Y, 0);
                    CornerTopLeft = new XYZ(CornerBottomRight.X - width, CornerBottomRight.Y + height, 0);
                    CornerBottomLeft = new XYZ(CornerTopLeft.X, CornerBottomRight.Y, 0);
                    CornerTopRight = new XYZ(CornerBottomRight.X, CornerTopLeft.Y, 0);
                    break;
            }
            CalcCenterPoint();
        }
        public ViewItem(XYZ cornerTopLeft, XYZ cornerBottomRight, String type, View v)
        {
            CornerTopLeft = cornerTopLeft;
            CornerBottomRight = cornerBottomRight;
            CornerTopRight = new XYZ(CornerBottomRight.X, CornerTopLeft.Y, 0);
            CornerBottomLeft = new XYZ(CornerTopLeft.X, CornerBottomRight.Y, 0);
            CalcCenterPoint();
            Type = type;
            View = v;
        }

        /// <summary>
        /// Averages the X of the two top corners and the Y of the two left corners. For example,
        /// top-left (1, 2), top-right (1.5, 2) and bottom-left (1, 1.7) give (1.25, 1.85). Call it
        /// again after changing any corner.
        /// </summary>
        public void CalcCenterPoint()
        {
            double center_x = ((double)CornerTopLeft.X + (double)CornerTopRight.X) / 2;
            double center_y = ((double)CornerTopLeft.Y + (double)CornerBottomLeft.Y) / 2;
            CenterPoint = new XYZ(center_x, center_y, 0);
        }

        /// <summary>
        /// Draws only the top-left to bottom-right diagonal as a detail curve on the sheet. The
        /// colour is set on that line style's category, not on the single curve.
        /// </summary>
        public void Draw(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.View sheet)
        {
            using (Transaction t = Extensions.TransactionUtilities.SetErrorHandling(new Transaction(doc)))
            {
                t.Start("create test detail line");
                Line line = Line.CreateBound(CornerTopLeft, CornerBottomRight);
                DetailCurve curve = doc.Create.NewDetailCurve(sheet, line);
                GraphicsStyle myLineStyle = (curve.LineStyle as GraphicsStyle);
                myLineStyle.GraphicsStyleCategory.LineColor = new Color(250, 100, 10);
                t.Commit();
            }
        }

        /// <summary>
        /// Looks up the line pattern named "Long dash", and First throws if there is none. It then
        /// creates the subcategory "New LineStyle" under the built-in Lines category and gives it
        /// weight 8, red colour and that pattern for projection, all in one transaction.
        /// </summary>
        public void CreateLineStyle(Document doc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc)
                .OfClass(typeof(LinePatternElement));




            LinePatternElement solidLinePattern = collector.Cast<LinePatternElement>()
                      .First(linePattern => linePattern.Name == "Long dash");


            Categories categories = doc.Settings.Categories;
            Category modelLinesCategory = categories.get_Item(BuiltInCategory.OST_Lines);


            using (Transaction t = RalveZo.Revit.Extensions.TransactionUtilities.SetErrorHandling(new Transaction(doc)))
            {
                t.Start("Create LineStyle");

                Category lineStyle = categories.NewSubcategory(modelLinesCategory, "New LineStyle");
                doc.Regenerate();
                lineStyle.SetLineWeight(8, GraphicsStyleType.Projection);
                lineStyle.LineColor = new Color(255, 0, 0);
                lineStyle.SetLinePatternId(solidLinePattern.Id, GraphicsStyleType.Projection);


                t.Commit();
            }
        }

        /// <summary>
        /// Any anchor other than the four corners, such as Center, falls back to the top-left
        /// corner.
        /// </summary>
        public XYZ GetCorner(AnchorPoint a)
        {
            switch (a)
            {
                case AnchorPoint.BottomLeft:
                    return CornerBottomLeft;
                case AnchorPoint.BottomRight:
                    return CornerBottomRight;
                case AnchorPoint.TopLeft:
                    return CornerTopLeft;
                case AnchorPoint.TopRight:
                    return CornerTopRight;

                default:
                    return CornerTopLeft;
            }
        }


    }

}
