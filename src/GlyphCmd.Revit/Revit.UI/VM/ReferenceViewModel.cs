/*
 * Pairs a display name with an integer key and a selection flag that starts out false. Equality
 * needs both the key and the name to match, while the hash uses the key alone.
 */
using RalveZo.Glyph.UI.ViewModels.Base;
using System;

namespace RalveZo.Glyph.UI.ViewModels.Revit.Elements
{
    public class ReferenceViewModel : BaseViewModel
    {
        #region Fields

        private string _name;
        private bool _isSelected;

        #endregion Fields

        #region Getters/Setters

        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        public int ReferenceEnum { get; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        #endregion Getters/Setters

        #region Constructors

        public ReferenceViewModel(string name, int referenceEnum) : base()
        {
            ReferenceEnum = referenceEnum;
            Name = name;
            IsSelected = false;
        }

        #endregion Constructors

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Two entries with key 5 named A and B are unequal but share a hash, which hash
        /// collections allow; renaming an entry held in a set changes what it equals while its hash
        /// stays the same.
        /// </summary>
        public override bool Equals(object obj)
        {
            var vm = obj as ReferenceViewModel;
            if (vm != null)
            {
                return (vm.ReferenceEnum.Equals(ReferenceEnum) &&
                        vm.Name.Equals(Name));
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Consistent with Equals, because equal entries always share a key.
            return ReferenceEnum;
        }
    }
}
