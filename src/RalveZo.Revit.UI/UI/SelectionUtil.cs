/*
 * Reports whether a stored unique id still names an element. Only an id that passes IsGuidFormat
 * and that the document cannot resolve counts as invalid; any other string is reported valid.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using RalveZo.Common.Extensions;

namespace RalveZo.Revit.UI
{
    public static class SelectionUtil
    {
        public static bool IsSelectedElementValid(Document doc, string uniqueID)
        {
            if (uniqueID.IsGuidFormat() && doc.GetElement(uniqueID) == null) 
            { 
                return false;
            }
            return true;
        }
    }
}
