/*
 * Item for an element in a linked model that also records the linked model's name.
 */
using System;
using Autodesk.Revit.DB;

namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public partial class LinkedElementViewModel : ElementViewModel
    {
        public LinkedElementViewModel(string docName, int elementId, string name, string uniqueId, string linkedModelName)
            : base(docName, elementId, uniqueId, name)
        {
            LinkedModelName = linkedModelName;
        }



        public override string ToString()
        {
            return ElementName;
        }



        /// <summary>
        /// Compares ElementId only, ignoring both UniqueId and LinkedModelName.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is LinkedElementViewModel e)
                return e.ElementId.Equals(ElementId);
            return false;
        }

        public override int GetHashCode()
        {
            return ElementId;
        }
    }
}
