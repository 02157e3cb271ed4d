/*
 * Measures the drawing area inside a title block type. GetTitleBlockBorderWidths supplies the
 * outline and four border widths, and the area is the outline less the borders on each axis. The
 * success flag is stored, but the sizes are computed regardless of it.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using RalveZo.Revit.Elements;
using RalveZo.Revit.Sheets;


namespace RalveZo.Glyph.Revit.Commands.Sheets.Helpers
{
    public class TitleBlockDrawingArea
    {
        public int TitleBlockTypeId { get; }
        public double Width { get; }
        public double Height { get; }
        public double BorderLeft { get; }
        public double BorderBottom { get; }
        public bool DrawingAreaCalculatedSuccesfully { get; }

        public TitleBlockDrawingArea(FamilySymbol titleBlockType)
        {
            TitleBlockTypeId = FamilyElementUtil.GetElementIdInteger(titleBlockType.Id);

            double rightBorder;
            double topBorder;
            double leftBorder;
            double bottomBorder;
            BoundingBoxUV tbOutline;
            DrawingAreaCalculatedSuccesfully = SheetUtil.GetTitleBlockBorderWidths(titleBlockType, out rightBorder, out topBorder, out leftBorder, out bottomBorder, out tbOutline);

            // Example: an outline from U 0 to 36 with borders of 1.5 left and 0.5 right gives a
            // width of 34.
            var outlineWidth = tbOutline.Max.U - tbOutline.Min.U;
            Width = outlineWidth - (rightBorder + leftBorder);

            var outlineHeight = tbOutline.Max.V - tbOutline.Min.V;
            Height = outlineHeight - (bottomBorder + topBorder);

            BorderLeft = leftBorder;
            BorderBottom = bottomBorder;
        }
    }
}
