/*
 * Pick filter that accepts every element but lets a pick through only when the reference points to
 * a surface. The result is that a user can select faces and nothing else.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System;

namespace RalveZo.Revit.SelectionFilters
{
    public class FaceSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            //Allow any element
            return true;
        }
        /// <summary>
        /// Runs for each candidate reference. It returns true only when the reference type is
        /// REFERENCE_TYPE_SURFACE, so edges, points and whole-element references are all rejected.
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position)
        {
            //Only allow face selection
            if(reference.ElementReferenceType.Equals(ElementReferenceType.REFERENCE_TYPE_SURFACE))
            {
                return true;
            }
            return false;
        }
    }
}
