/*
 * Maps Revit's display unit system to Glyph's: METRIC becomes Metric, and every other DisplayUnit
 * value becomes Imperial.
 */
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.Revit.Convert.Units
{
    public static class RevitDisplayUnitConverter
    {
        public static RevitDisplayUnit ConvertRevitUnitsToGlyphRevitUnits(DisplayUnit displayUnit) =>
            displayUnit == DisplayUnit.METRIC ? RevitDisplayUnit.Metric : RevitDisplayUnit.Imperial;
    }
}
