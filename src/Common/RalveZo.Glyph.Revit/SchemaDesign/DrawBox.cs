/*
 * Holds a rectangle on a sheet as four corners worked out once from a top-left corner, a width and
 * a height, with Y growing upward so the bottom corners sit height below the top. It also carries
 * the view item placed in the box. GetCorner maps an anchor point to one of the stored corners.
 * Json.NET fills the corners through the private constructor and private setters.
 */
namespace RalveZo.Revit.Sheets.SchemaDesign;
using Common.Structs;
using RalveZo.Revit.Sheets.SchemaDesign.Base;
using Newtonsoft.Json;

/// <summary>
/// Draw Box class, to hold the location on the sheet, and any views are on the sheet
/// </summary>
    [JsonObject]
    public class SchemaDrawBox : BaseSchemaDrawBoxItem
    {
        public ISchemaViewItem ViewItem { get; set; }
        [JsonProperty]
        public XY TopLeftCorner { get; private set; }
        
        [JsonProperty]
        public XY TopRightCorner { get; private set; }
        [JsonProperty]
        public XY BottomLeftCorner { get; private set; }
        [JsonProperty]
        public XY BottomRightCorner { get; private set; }

        
        [JsonConstructor]
        private SchemaDrawBox(){}
        /// <summary>
        /// This overload leaves the four corners and ViewItem unassigned.
        /// </summary>
        internal SchemaDrawBox(int index, double width, double height) : base(index, width, height){}
        public SchemaDrawBox(int index, XY topLeftCorner, double width, double height, ISchemaViewItem viewItem) : base(index, width,height)
        {
            ViewItem = viewItem;
            TopLeftCorner = topLeftCorner;
            // For example, a top-left of (0, 10) with width 4 and height 3 gives a top-right of
            // (4, 10), a bottom-left of (0, 7) and a bottom-right of (4, 7).
            TopRightCorner = new XY(topLeftCorner.X + width, topLeftCorner.Y);
            BottomLeftCorner = new XY(topLeftCorner.X, topLeftCorner.Y - height);
            // This reads the two corners set just above, so it has to come after them.
            BottomRightCorner = new XY(TopRightCorner.X, BottomLeftCorner.Y);
        }

        public XY GetCorner(Common.Enums.Geometry.AnchorPoint a)
        {
            switch (a)
            {
                case Common.Enums.Geometry.AnchorPoint.BottomLeft:
                    return BottomLeftCorner;
                case Common.Enums.Geometry.AnchorPoint.BottomRight:
                    return BottomRightCorner;
                case Common.Enums.Geometry.AnchorPoint.TopLeft:
                    return TopLeftCorner;
                case Common.Enums.Geometry.AnchorPoint.TopRight:
                    return TopRightCorner;

                // Any anchor not listed above falls back to the top-left corner.
                default:
                    return TopLeftCorner;
            }
        }

    }
