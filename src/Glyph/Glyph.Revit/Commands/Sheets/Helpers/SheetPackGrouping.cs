/*
 * Ties a set of grouping element ids to the views or sheets that belong to them, along with their
 * view and sheet trackers. One constructor starts from a list of views and the other from a single
 * sheet, so each grouping begins with either views or one sheet.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;

namespace RalveZo.Glyph.Revit.Commands.Sheets.Helpers
{
    public class SheetPackGrouping
    {
        public IEnumerable<ElementId> GroupingElements { get; }
        public List<View> Views { get; set; } = new List<View>();
        public List<ViewSheet> Sheets { get; set; } = new List<ViewSheet>();
        public List<ViewTracker> ViewTrackers { get; set; } = new List<ViewTracker>();
        public List<SheetTracker> SheetTrackers { get; set; } = new List<SheetTracker>();

        public SheetPackGrouping(List<ElementId> groupingElements, List<View> views)
        {
            GroupingElements = groupingElements;
            // The caller's list becomes Views directly, replacing the empty default list.
            Views = views;
        }

        public SheetPackGrouping(List<ElementId> groupingElements, ViewSheet sheet)
        {
            GroupingElements = groupingElements;
            // Adds to the default empty Sheets list, so Views stays empty for a sheet-based
            // grouping.
            Sheets.Add(sheet);
        }
    }
}
