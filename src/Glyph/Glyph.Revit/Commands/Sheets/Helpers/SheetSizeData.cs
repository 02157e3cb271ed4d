/*
 * Holds fixed sheet dimensions and the border width on each side, all set once in the constructor.
 */
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.Revit.Commands.Sheets.Helpers
{
    public class SheetSizeData
    {
        public double Width { get; }
        public double Height { get; }
        public double BorderTop { get; }
        public double BorderLeft { get; }
        public double BorderBottom { get; }
        public double BorderRight { get; }

        /// <summary>
        /// The borders are taken in the order right, top, left, bottom, which differs from the
        /// property order, so arguments must follow this parameter order.
        /// </summary>
        public SheetSizeData(double width, double height, double borderRight, double borderTop, double borderLeft, double borderBottom)
        {
            Width = width;
            Height = height;
            BorderTop = borderTop;
            BorderLeft = borderLeft;
            BorderBottom = borderBottom;
            BorderRight = borderRight;
        }
    }
}
