/*
 * Base item for model elements, holding id, name, unique id, document name, the schedule template
 * flag and optional assembly categories.
 */
using System.Collections.Generic;

namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public partial class ElementViewModel : BaseViewModel
    {
        /// <summary>
        /// assemblyCategories stays null unless a caller such as AssemblyViewModel passes a list.
        /// </summary>
        public ElementViewModel(string documentName, int elementId, string uniqueId, string elementName, bool isScheduleViewTemplate = false, List<int> assemblyCategories = null)
        {
            ElementId = elementId;
            ElementName = elementName;
            UniqueId = uniqueId;
            DocumentName = documentName;
            IsScheduleViewTemplate = isScheduleViewTemplate;
            AssemblyCategories = assemblyCategories;
        }



        /// <summary>
        /// Both ElementId and UniqueId must match. Hashing on ElementId alone stays consistent,
        /// because equal items share it.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ElementViewModel m)
                return m.ElementId == ElementId && m.UniqueId == UniqueId;
            return false;
        }

        public override int GetHashCode()
        {
            return ElementId;
        }


        public override string ToString()
        {
            return ElementName;
        }
    }
}
