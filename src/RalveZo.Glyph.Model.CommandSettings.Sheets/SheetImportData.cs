/*
 * Holds workbook data read for a sheet import, together with a map from each column's Guid to a
 * sheet parameter id. GetParameterFromId uses that map to find the parameter on a given sheet that
 * a column's values belong to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Common.IO;

namespace RalveZo.Glyph.Model.CommandSettings.Sheets
{
    public class SheetImportData
    {
        public IList<TabularSheetData> WorkbookData { get; } = new List<TabularSheetData>();

        public Dictionary<Guid, int> ColumnIdToParameterIdDict { get; } = new Dictionary<Guid, int>();

        public void AddColumnParameterKeyValuePair(Guid id, int i)
        {
            // Dictionary.Add throws on a duplicate column id, so each column can be mapped only
            // once.
            ColumnIdToParameterIdDict.Add(id, i);
        }

        public Parameter GetParameterFromId(ViewSheet vs, Guid id)
        {
            if (ColumnIdToParameterIdDict.ContainsKey(id))
            {
                var parameterInt = ColumnIdToParameterIdDict[id];
                // Searches the sheet's parameters in turn for the one whose integer id matches;
                // FirstOrDefault gives null if the sheet has no such parameter.
                var parameter = vs.Parameters.Cast<Parameter>().FirstOrDefault(p => p.Id.IntegerValue.Equals(parameterInt));                
                return parameter;
            }

            // A column with no mapping also yields null, so callers must handle null in both
            // cases.
            return null;
        }
    }
}
