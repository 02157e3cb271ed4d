/*
 * Converts metric values to feet and back at 0.3048 per foot, rounding to two decimals; any
 * display unit other than METRIC passes the value through unchanged.
 */
using Autodesk.Revit.DB;
using System;

namespace RalveZo.Revit
{
    public static class UnitUtil
    {
        public static double GetCorrectUnitsBasedOnProjectUnits(DisplayUnit displayUnits, double value)
        {
            if(displayUnits != DisplayUnit.METRIC)
            {
                return value;
            }
            // For example, 1.0 becomes 3.28.
            return Math.Round(value / 0.3048, 2);
        }

        public static double ConvertBackToDisplayUnitsBasedOnProjectUnits(DisplayUnit displayUnits, double value)
        {
            if(value == 0)
            {
                return 0;
            }
            if(displayUnits != DisplayUnit.METRIC)
            {
                return value;
            }
            // For example, 3.28 becomes 0.999744, which rounds to 1.0.
            return Math.Round(value * 0.3048, 2);
        }
    }
}
