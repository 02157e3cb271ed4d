/*
 * Holds the display state of one selectable entry: selection flag, icon path, icon image, name,
 * action and description. Each setter stores the value and calls the base view model's
 * OnPropertyChanged, but only when the new value differs from the current one.
 */
using System;
using System.Windows.Media;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.UI.ViewModels.Base;

namespace RalveZo.Glyph.UI.Tasks
{
    public class GlyphItemViewModel : BaseViewModel
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Assigning the current selection state returns early, so reasserting selection
                // raises no notification.
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        private string _iconPath;
        public string IconPath
        {
            get => _iconPath;
            set
            {
                // The two-argument string.Equals compares ordinally and counts two nulls as equal,
                // so clearing an already-null path raises nothing.
                if (string.Equals(_iconPath, value)) return;
                _iconPath = value;
                OnPropertyChanged(nameof(IconPath));
            }
        }

        private ImageSource _icon;
        public ImageSource Icon
        {
            get => _icon;
            set
            {
                // Static Equals accepts null on either side, so assigning null to an empty icon is
                // skipped without an exception.
                if (Equals(_icon, value)) return;
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value)) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private ItemAction _action;
        public ItemAction Action
        {
            get => _action;
            set
            {
                // Enum values compare by their underlying number.
                if (_action == value) return;
                _action = value;
                OnPropertyChanged(nameof(Action));
            }
        }

        private string _description;
        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value)) return;
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
    }
}
