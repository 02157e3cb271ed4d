/*
 * Base view model for a Revit element. Id and unique id are fixed at construction, while the name
 * can change and notifies listeners through OnPropertyChanged. Equality and hashing use only
 * ElementId, so instances of different subclasses with the same id compare equal here.
 */
using RalveZo.Glyph.UI.ViewModels.Base;
using System;

namespace RalveZo.Glyph.UI.ViewModels.Revit.Elements
{
    public class ElementViewModel : BaseViewModel
    {
        private string elementName;
        public string ElementName
        {
            get { return elementName; }
            set
            {
                // Ordinal comparison skips the notification when the name is unchanged; a null
                // name set at construction raises none, since the field starts null.
                if (string.Equals(elementName, value, StringComparison.Ordinal))
                    return;
                elementName = value;
                OnPropertyChanged();
            }
        }

        public int ElementId { get; }

        public string UniqueId { get; }

        public ElementViewModel(int elementId, string uniqueId, string elementName)
        {
            ElementId = elementId;
            ElementName = elementName;
            UniqueId = uniqueId;
        }

        public override bool Equals(object obj)
        {
            if (obj is ElementViewModel vm)
            {
                // Unique id and name are ignored, so an element and a subclass instance with the
                // same id are equal.
                return vm.ElementId.Equals(ElementId);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Returns the id itself, keeping the hash consistent with Equals.
            return ElementId;
        }

        public override string ToString()
        {
            return ElementName;
        }
    }
}
