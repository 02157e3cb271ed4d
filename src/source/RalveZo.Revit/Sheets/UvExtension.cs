using Autodesk.Revit.DB;

using RalveZo.Common.Math;

namespace RalveZo.Glyph.Revit.Commands.Sheets.Helpers
{
    public static class UvExtension
    {
        /// <summary>
        /// True only when the normalised vector is ±V within 1e-6. For example, (0,-2) is vertical,
        /// while (0.001,1) is not.
        /// </summary>
        public static bool IsVertical(this UV uv)
        {
            var normalized = uv.Normalize();
            // can have a bit of tolerance on the "almost zero" value
            if (Math.IsAlmostZero(normalized.U, 0.000001) && Math.IsAlmostEqual(System.Math.Abs(normalized.V), 1, 0.000001))
            {
                return true;
            }
            return false;
        }
    }
}
