/*
 * Availability check that reports the command as available whatever the application state or
 * selected categories.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RalveZo.Revit.Application.CommandAvailability
{
    public class ZeroDocStateAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
