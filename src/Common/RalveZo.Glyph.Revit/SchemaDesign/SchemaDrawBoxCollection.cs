/*
 * Represents the whole layout of a sheet as a row whose Columns hold the top-level
 * SchemaDrawBoxColumn entries. CreateNewCollection starts a blank layout: one column holding one
 * draw box that spans the full width and height. CreateCollectionFromUI wraps columns the caller
 * has already built.
 */
namespace RalveZo.Revit.Sheets.SchemaDesign;
using Common.Enums.Geometry;
using Common.Structs;
using Common.Interfaces;
using RalveZo.Revit.Sheets.SchemaDesign.Base;
using Newtonsoft.Json;
using System.Collections.Generic;
    [JsonObject]
    public class SchemaDrawBoxCollection : SchemaDrawBoxRow
    {
        [JsonConstructor]
        private SchemaDrawBoxCollection() { }
        private SchemaDrawBoxCollection(double width, double height) : base(0, width, height) { }

        public static SchemaDrawBoxCollection CreateNewCollection(SheetSchema ss)
        {
            return InitializeFirstColumn(ss.Width, ss.Height);
        }
        
        public static SchemaDrawBoxCollection CreateNewCollection(double width, double height)
        {
            return InitializeFirstColumn(width, height);
        }

        /// <summary>
        /// Uses the parameterless constructor, so the base receives no index or size. Only the
        /// column list is filled, in the order given.
        /// </summary>
        public static SchemaDrawBoxCollection CreateCollectionFromUI(IList<SchemaDrawBoxColumn> columns)
        {
            var returnCollection = new SchemaDrawBoxCollection();

            foreach (var column in columns)
            {
                returnCollection.Columns.Add(column);
            }
            return returnCollection;
        }


        private static SchemaDrawBoxCollection InitializeFirstColumn(double width, double height)
        {
            var returnCollection = new SchemaDrawBoxCollection(width, height);
            var SDBC = SchemaDrawBoxColumn.InitializeFirstColumn(0, width, height);
            returnCollection.Columns.Add(SDBC);
            return returnCollection;
        }
    }
