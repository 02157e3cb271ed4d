using System;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Dimension
{
    /// <summary>
    /// A dimension option of a category that the user can pick, and order in a composer group.
    /// </summary>
    public class SortableDimensionOptionWrapperViewModel : BaseViewModel
    {
        private bool _isSelected;

        public SortableDimensionOptionWrapperViewModel(int categoryInt, DimensionOption dimensionOption, bool isSelectedDefault, Action addReferences, bool isInComposer = false)
        {
            CategoryInt = categoryInt;
            DimensionOption = dimensionOption;
            _isSelected = isSelectedDefault;
            AddReferences = addReferences;
            IsInComposer = isInComposer;
        }

        public int CategoryInt { get; }
        public DimensionOption DimensionOption { get; }
        public string Name => DimensionOption.GetEnumDescription();
        public bool IsInComposer { get; }
        /// <summary>Called when the option is picked or unpicked, so that the references follow the options picked.</summary>
        public Action AddReferences { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                AddReferences?.Invoke();
                OnPropertyChanged();
            }
        }
    }
}
