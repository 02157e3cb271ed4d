using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.Model.Converters
{
    /// <summary>
    /// Unit conversions for the values users type, by the Glyph unit system (the Revit-side twin is RalveZo.Revit.UnitUtil).
    /// </summary>
    public static class UnitUtil
    {
        private static DisplayUnit ToRevit(RevitDisplayUnit unit) => unit == RevitDisplayUnit.Metric ? DisplayUnit.METRIC : DisplayUnit.IMPERIAL;

        public static double GetCorrectUnitsBasedOnProjectUnits(RevitDisplayUnit displayUnit, double value) =>
            RalveZo.Revit.UnitUtil.GetCorrectUnitsBasedOnProjectUnits(ToRevit(displayUnit), value);

        public static double ConvertBackToDisplayUnitsBasedOnProjectUnits(RevitDisplayUnit displayUnit, double value) =>
            RalveZo.Revit.UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(ToRevit(displayUnit), value);
    }
}
