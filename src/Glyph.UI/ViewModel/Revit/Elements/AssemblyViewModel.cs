/*
 * Assembly element item that hands its categories to the base, passes the name before the unique
 * id, and always sets the schedule template flag to false.
 */
using System.Collections.Generic;

namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public class AssemblyViewModel : ElementViewModel
    {
        public AssemblyViewModel(string docName, int elementId, string elementName, string uniqueId, List<int> assemblyCategories)
            : base(docName, elementId, uniqueId, elementName, false, assemblyCategories)
        {

        }
    }
}
