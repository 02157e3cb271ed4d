/*
 * Models a horizontal row of a sheet layout holding SchemaDrawBoxColumn entries, the counterpart
 * of a column. CreateRowFromUI sets the index, default size and sizing rules, then appends the
 * given columns in order, keeping the caller's column objects rather than copies.
 */
namespace RalveZo.Revit.Sheets.SchemaDesign;
using Common.Enums.Geometry;
using RalveZo.Revit.Sheets.SchemaDesign.Base;
using Newtonsoft.Json;
using System.Collections.Generic;




    public class SchemaDrawBoxRow : BaseSchemaDrawBoxItem
    {
        public IList<SchemaDrawBoxColumn> Columns { get; private set; } = new List<SchemaDrawBoxColumn>();

        [JsonConstructor]
        protected SchemaDrawBoxRow() { }
        /// <summary>
        /// With only protected and internal constructors, code outside this assembly can create a
        /// row only through CreateRowFromUI or a derived class.
        /// </summary>
        internal SchemaDrawBoxRow(int index, double defaultHorizontalSize, double defaultVerticalSize) : base(index, defaultHorizontalSize, defaultVerticalSize) { }

        public static SchemaDrawBoxRow CreateRowFromUI(int index, double width, double height, DrawBoxSize horizontalSizing, double horizontalSize, DrawBoxSize verticalSizing, double verticalSize, IList<SchemaDrawBoxColumn> columns)
        {
            var returnRow = new SchemaDrawBoxRow(index, width, height)
            {
                HorizontalSizing = horizontalSizing,
                HorizontalDrawBoxSize = horizontalSize,
                VerticalSizing = verticalSizing,
                VerticalDrawBoxSize = verticalSize,
            };

            foreach (var column in columns)
            {
                returnRow.Columns.Add(column);
            }           
            return returnRow;
        }

    }
