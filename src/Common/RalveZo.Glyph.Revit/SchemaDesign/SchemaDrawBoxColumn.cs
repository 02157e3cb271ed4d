/*
 * Models a vertical column of a sheet layout whose DrawBoxesOrRows list holds draw boxes or nested
 * rows, so columns and rows can nest into a tree of areas. The factories set the base index and
 * size, and CreateColumnFromUI also sets the horizontal and vertical sizing rules. The given items
 * are then appended in order.
 */
namespace RalveZo.Revit.Sheets.SchemaDesign;
using Common.Enums.Geometry;
using RalveZo.Revit.Sheets.SchemaDesign.Base;
using Newtonsoft.Json;
using System.Collections.Generic;

    //Vertical Columns
    [JsonObject]
    public class SchemaDrawBoxColumn : BaseSchemaDrawBoxItem
    {
        public IList<BaseSchemaDrawBoxItem> DrawBoxesOrRows { get; private set; } = new List<BaseSchemaDrawBoxItem>();


        [JsonConstructor]
        private SchemaDrawBoxColumn() { }
        private SchemaDrawBoxColumn(int index, double width, double height) : base(index, width, height) { }

        public static SchemaDrawBoxColumn CreateColumnFromUI(int index, double width, double height, DrawBoxSize horizontalSizing, double horizontalSize, DrawBoxSize verticalSizing, double verticalSize, IList<BaseSchemaDrawBoxItem> columnItems)
        {
            var returnColumn = new SchemaDrawBoxColumn(index, width, height)
            {
                HorizontalSizing = horizontalSizing,
                HorizontalDrawBoxSize = horizontalSize,
                VerticalSizing = verticalSizing,
                VerticalDrawBoxSize = verticalSize
            };

            foreach (var item in columnItems)
            {
                returnColumn.DrawBoxesOrRows.Add(item);
            }
            return returnColumn;
        }


        /// <summary>
        /// The single draw box gets the same index and full size as the column, with no view item
        /// and no corners set.
        /// </summary>
        internal static SchemaDrawBoxColumn InitializeFirstColumn(int index, double width, double height)
        {
            var returnColumn = new SchemaDrawBoxColumn(index, width, height);
            var box = new SchemaDrawBox(index, width, height);
            returnColumn.DrawBoxesOrRows.Add(box);


            return returnColumn;
        }


    }
