using Autodesk.Revit.DB;

namespace RalveZo.Revit.Elements
{
    public static class FamilyElementUtil
    {
        /// <summary>
        /// The id as an integer, whichever of IntegerValue or Value the Revit version offers.
        /// </summary>
        public static int GetElementIdInteger(this ElementId id) => (int)id.Value;

        public static int GetElementIdInteger(this ScheduleFieldId id) => id.IntegerValue;

        public static ElementId ToElementId(this BuiltInCategory category) => new ElementId(category);
    }
}
