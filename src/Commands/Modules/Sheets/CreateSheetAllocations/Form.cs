using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Settings.SheetSchema;
using System.Collections.Generic;

namespace RalveZo.Glyph.Revit.Commands.Sheets
{
    /// <summary>
    /// Helper Class that pairs a Zone with all eligible Views for that Zone.
    /// </summary>
    class ZoneAndEligibleViews
    {
        public ZoneAndEligibleViews()
        {
        }
        public Zone Zone { get; }
        public List<ElementId> EligibleViews { get; }
    }
}
