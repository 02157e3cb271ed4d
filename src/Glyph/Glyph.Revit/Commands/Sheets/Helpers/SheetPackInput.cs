/*
 * Gathers what a sheet pack works on: groupings plus the views, sheets and trackers that belong to
 * no grouping. The All properties flatten everything, putting ungrouped items first and then each
 * grouping's items in list order.
 */
using Autodesk.Revit.DB;

using RalveZo.Glyph.Model.Settings.SheetSchema;

using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Glyph.Revit.Commands.Sheets.Helpers
{
    public class SheetPackInput
    {
        public List<SheetPackGrouping> SheetPackGroupings { get; set; } = new List<SheetPackGrouping>();
        public List<View> UngroupedViews { get; set; } = new List<View>();
        public List<ViewSheet> UngroupedSheets { get; set; } = new List<ViewSheet>();
        public List<ViewTracker> UngroupedViewTrackers { get; set; } = new List<ViewTracker>();
        public List<SheetTracker> UngroupedSheetTrackers { get; set; } = new List<SheetTracker>();

        public SheetPackInput() { }

        /// <summary>
        /// Built lazily with LINQ, so every enumeration re-reads the current lists; AllViews works
        /// the same way.
        /// </summary>
        public IEnumerable<ViewSheet> AllSheets
        {
            get
            {
                return UngroupedSheets.Concat(SheetPackGroupings.SelectMany(spg => spg.Sheets));
            }
        }
        public IEnumerable<View> AllViews
        {
            get
            {
                return UngroupedViews.Concat(SheetPackGroupings.SelectMany(spg => spg.Views));
            }
        }

        public List<SheetTracker> AllSheetTrackers
        {
            // Materialized into a new list on each read. Null entries in the groupings' tracker
            // lists are dropped.
            get {  return UngroupedSheetTrackers.Concat(SheetPackGroupings.SelectMany(spg => spg.SheetTrackers).Where(st => st != null)).ToList(); }
        }
    }
}
