/*
 * Pick filter that accepts elements only when they are Viewport objects. It rejects every
 * sub-element reference, so only whole viewports can be picked.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace RalveZo.Revit.SelectionFilters
{
    public class ViewportSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            //only allow viewport objects
            if(elem is Viewport v)
            {
                return true;
            }
            return false;
        }
        public bool AllowReference(Reference reference, XYZ position)
        {
            //Not used for viewport selection
            return false;
        }
    }
}
