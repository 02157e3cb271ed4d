namespace RalveZo.Revit.Sheets.SchemaDesign.PremadeSchema;
using Common.Enums.Geometry;
using Common.Structs;
using RalveZo.Common.Enums.FilterSort;
using RalveZo.Revit.Core;
using RalveZo.Revit.Sheets.SchemaDesign.Base;
using System.Collections.Generic;
using static Common.Math.Math;



    internal static class PremadeSheetSchemaUtil
    {
        /// <summary>
        /// Builds a column that holds a single box at index 0 with an empty view group. The same
        /// width and height serve as both the base size and the sizing values.
        /// </summary>
        internal static SchemaDrawBoxColumn MakeSchemaColumn(int columnIndex, double topLeftX, double topLeftY, DrawBoxSize horizontalSizing, double width, DrawBoxSize verticalSizing, double height)
        {
            var sDBox = new SchemaDrawBox(0, new XY(topLeftX, topLeftY), width, height, new SchemaViewGroup());
            var drawBoxCollection = new List<BaseSchemaDrawBoxItem>() { sDBox };
            var returnSchema = SchemaDrawBoxColumn.CreateColumnFromUI(columnIndex, width, height, horizontalSizing, width, verticalSizing, height, drawBoxCollection);
            return returnSchema;
        }

        //So the only property you can really choose is if the Skinny Column is full height or not...
        internal static double notesColumnWidth = InToFt(6);
    }

    /// <summary>
    /// Standard sheet with one main drawing area
    /// </summary>
    public class Schema1 : SheetSchema
    {
        /// <summary>
        /// The base constructor sets no corner, Width, Height, borders or DrawingArea; only
        /// CreateSheetSchema fills those.
        /// </summary>
        public Schema1() : base()
        {
            HorizontalSizing = DrawBoxSize.Remainder;
            VerticalSizing = DrawBoxSize.Remainder;
            HorizontalDrawBoxSize = 3.5;
            VerticalDrawBoxSize = 2.5;
            SchemaName = "Layout - 1 Box";
            TitleBlockId = "46795";  //Defaulted to be the Key Plan (master nude) title block

            // 3.5 - 0.5 = 3.0, so the single column leaves room for the notes width at the right
            // edge.
            var col0Width = HorizontalDrawBoxSize - PremadeSheetSchemaUtil.notesColumnWidth;
            // Top-left Y is the full height of 2.5, so the box runs from y = 2.5 down to 0.
            var notesColumn = PremadeSheetSchemaUtil.MakeSchemaColumn(0, 0, VerticalDrawBoxSize, DrawBoxSize.Remainder, col0Width, DrawBoxSize.Remainder, VerticalDrawBoxSize);
            
            DrawBoxes = SchemaDrawBoxCollection.CreateCollectionFromUI(new List<SchemaDrawBoxColumn>() { notesColumn });
        }
    }

    /// <summary>
    /// Sheet with two columns, one larger column on the left for plans, and a narrow column on the right for, by default, keynotes and annotations
    /// </summary>
    public class Schema2 : SheetSchema
    {

        public Schema2() : base()
        {
            HorizontalSizing = DrawBoxSize.Remainder;
            VerticalSizing = DrawBoxSize.Remainder;
            HorizontalDrawBoxSize = 3.5;
            VerticalDrawBoxSize = 2.5;
            SchemaName = "Layout - 2 Boxes";
            TitleBlockId = "46795";  //Defaulted to be the Key Plan (master nude) title block

            // Column 0 is 3.0 wide and column 1 starts at x = 3.0 with a fixed 0.5, so together
            // they fill 3.5.
            var col0Width = HorizontalDrawBoxSize - PremadeSheetSchemaUtil.notesColumnWidth;
            var col0 = PremadeSheetSchemaUtil.MakeSchemaColumn(0, 0, VerticalDrawBoxSize, DrawBoxSize.Remainder, col0Width, DrawBoxSize.Remainder, VerticalDrawBoxSize);
            var col1 = PremadeSheetSchemaUtil.MakeSchemaColumn(1, col0Width, VerticalDrawBoxSize, DrawBoxSize.Fixed, PremadeSheetSchemaUtil.notesColumnWidth, DrawBoxSize.Remainder, VerticalDrawBoxSize);

            DrawBoxes = SchemaDrawBoxCollection.CreateCollectionFromUI(new List<SchemaDrawBoxColumn>() { col0, col1 });
        }
    }
