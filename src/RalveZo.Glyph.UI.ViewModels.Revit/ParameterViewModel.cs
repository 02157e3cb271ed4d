/*
 * View model for a parameter offered for a category. The name notifies on change, while the
 * category, id, flags and storage type are fixed at construction. Equality and hashing use only
 * ParameterId, so the same parameter listed under two categories counts as one.
 */
using System;
using RalveZo.Glyph.UI.ViewModels.Base;
using Autodesk.Revit.DB;

namespace RalveZo.Glyph.UI.ViewModels.Revit
{
    public class ParameterViewModel : BaseViewModel
    {
        public int CategoryEnum { get; }

        private string parameterName;

        public string ParameterName
        {
            get { return parameterName; }
            set
            {
                // Ordinal comparison skips the notification when the name is unchanged.
                if (string.Equals(parameterName, value, StringComparison.Ordinal))
                    return;
                parameterName = value;
                OnPropertyChanged();
            }
        }

        public int ParameterId { get; }

        public bool UserModifiable { get; }

        public bool IsReadOnly { get; }

        public bool IsInstance { get; }

        public StorageType StorageType { get; }

        public ParameterViewModel(int categoryEnum, string parameterName, int parameterId, bool userModifiable, bool isReadOnly, bool isInstance, StorageType storageType)
        {
            CategoryEnum = categoryEnum;
            ParameterName = parameterName;
            ParameterId = parameterId;
            UserModifiable = userModifiable;
            IsInstance = isInstance;
            IsReadOnly = isReadOnly;
            StorageType = storageType;
        }

        public override string ToString()
        {
            return ParameterName;
        }

        public override bool Equals(object obj)
        {
            if (obj is ParameterViewModel vm)
            {
                // CategoryEnum, name and flags are ignored in the comparison.
                return vm.ParameterId.Equals(ParameterId);
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                // Starting from 0, the multiply contributes nothing, so the hash equals
                // ParameterId; for example, id 42 hashes to 42, matching Equals.
                hashCode = (hashCode * 397) ^ ParameterId;
                return hashCode;
            }
        }
    }
}
