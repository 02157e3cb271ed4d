/*
 * Wraps one DimensionWallOption value with an IsSelected flag and a display name, so a list of
 * wall options can be shown and ticked. The dimension category view model reads IsSelected to
 * decide which wall location references to offer. Each setter raises a change notification only
 * when the value actually changes.
 */
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Common.Utils;

namespace RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Dimension
{
    public class WallDimensionOptionWrapperViewModel : BaseViewModel
    {
        private DimensionWallOption _dimensionWallOption;
        private bool _isSelected;
        private string _name;

        public DimensionWallOption DimensionWallOption
        {
            get
            {
                return this._dimensionWallOption;
            }
            set
            {
                var dimensionWallOption = this;
                if (this._dimensionWallOption == value)
                    return;
                this._dimensionWallOption = value;
                dimensionWallOption.OnPropertyChanged(nameof (DimensionWallOption));
            }
        }

        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }
            set
            {
                var isSelected = this;
                if (this._isSelected == value)
                    return;
                this._isSelected = value;
                isSelected.OnPropertyChanged(nameof (IsSelected));
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                var name = this;
                // string.Equals compares ordinally and treats two nulls as equal, so setting a
                // null name again raises nothing.
                if (string.Equals(this._name, value))
                    return;
                this._name = value;
                name.OnPropertyChanged(nameof (Name));
            }
        }

        /// <summary>
        /// Name is filled once here from the option's description; setting DimensionWallOption
        /// later does not refresh it.
        /// </summary>
        public WallDimensionOptionWrapperViewModel(DimensionWallOption dimensionWallOption)
        {
            this.DimensionWallOption = dimensionWallOption;
            this.Name = dimensionWallOption.GetDescription<DimensionWallOption>();
        }
    }
}
