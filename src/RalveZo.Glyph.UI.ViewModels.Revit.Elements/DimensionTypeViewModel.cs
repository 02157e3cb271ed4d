/*
 * View model for a dimension type, displayed as "family: type". DimensionTypeName holds that text
 * and raises a change notice when it changes. Equality and hashing rest only on ElementId.
 */
using System;

namespace RalveZo.Glyph.UI.ViewModels.Revit.Elements
{
    public class DimensionTypeViewModel : ElementTypeViewModel
    {
        private string dimensionTypeName;
        public string DimensionTypeName
        {
            get { return dimensionTypeName; }
            set
            {
                // Ordinal comparison skips the notification when the text is unchanged.
                if (string.Equals(dimensionTypeName, value, StringComparison.Ordinal))
                    return;
                dimensionTypeName = value;
                OnPropertyChanged();
            }
        }

        public DimensionTypeViewModel(string familyName, string typeName, int elementId, string uniqueId) : base(familyName, typeName, elementId, uniqueId)
        {
            // Example: family "Linear" and type "Diagonal" give "Linear: Diagonal"; the base
            // constructor has already set ElementName to the same string.
            DimensionTypeName = familyName + ": " + typeName;
        }

        public override string ToString()
        {
            return DimensionTypeName;
        }

        public override bool Equals(object obj)
        {
            if (obj is DimensionTypeViewModel vm)
            {
                // Narrower than the base classes: only another DimensionTypeViewModel with the
                // same id counts as equal, and names are ignored.
                return vm.ElementId.Equals(ElementId);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Returns the id itself, so equal objects hash alike.
            return ElementId;
        }
    }
}
