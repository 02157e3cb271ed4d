/*
 * Base view model for one unit of a naming scheme. It holds a back-reference to the owning scheme,
 * the unit's position, a separator flag and its text. Each setter raises a change notification
 * only when the value really changes. IsSeparator can be set only by subclasses, and the
 * custom-value subclass just seeds Value.
 */
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.ViewModels.Settings.NamingSettings;
using System;

namespace RalveZo.Glyph.UI.ViewModels.Settings.NamingSettings.NamingUnits
{
    public class NamingUnitViewModel : BaseViewModel
    {
        public NamingSchemeViewModel ParentScheme { get; }

        private int _schemeIndex;
        public int SchemeIndex
        {
            get => _schemeIndex;
            set
            {
                if (_schemeIndex == value) return;
                _schemeIndex = value;
                OnPropertyChanged("SchemeIndex");
            }
        }

        private bool _isSeparator;

        public bool IsSeparator
        {
            get => _isSeparator;
            protected set
            {
                if (_isSeparator == value) return;
                _isSeparator = value;
                OnPropertyChanged("IsSeparator");
            }
        }

        private string _value;

        public string Value
        {
            get => _value;
            set
            {
                // The comparison is ordinal, so a change of letter case, such as "a" to "A",
                // counts as a change and raises a notification.
                if (string.Equals(_value, value, StringComparison.Ordinal)) return;
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        protected NamingUnitViewModel(NamingSchemeViewModel parentScheme)
        {
            ParentScheme = parentScheme;
        }
    }

    public class CustomValueNamingUnitViewModel : NamingUnitViewModel
    {
        public CustomValueNamingUnitViewModel(NamingSchemeViewModel parent, string s) : base(parent) { Value = s;}
    }
}
