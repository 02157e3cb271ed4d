/*
 * Holds one schedule filter row for editing: the chosen parameter name, evaluator and value text,
 * plus flags that decide whether the value box accepts input. Each setter raises a notice only on
 * a real change, comparing strings ordinally. The command created in the constructor recomputes
 * IsValueTextBoxEnabled from IsReadOnly and the room-values flag, but only when it is invoked;
 * changing either flag by itself leaves the box state as it was.
 */
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.UI.ViewModels.Base;
using System;
using System.Windows.Input;

namespace RalveZo.Glyph.UI.ViewModels.Revit.Elements
{
    public class ScheduleFilterViewModel : BaseViewModel
    {
        #region Fields

        private string _parameterFilterSelectedName;
        private string _evaluator;
        private string _value;
        /// <summary>
        /// Backing field for RoomValuesChecked, which the command handler reads directly.
        /// </summary>
        private bool _isRoomValuesChecked;
        private bool _isValueTextBoxEnabled;
        private bool _isReadOnly;
        private ICommand _command;

        #endregion Fields

        #region Getters/Setters

        public string ParameterFilterSelectedName
        {
            get
            {
                return _parameterFilterSelectedName;
            }
            set
            {
                if (string.Equals(_parameterFilterSelectedName, value, StringComparison.Ordinal)) return;
                _parameterFilterSelectedName = value;
                OnPropertyChanged();
            }
        }

        public string Evaluator
        {
            get
            {
                return _evaluator;
            }
            set
            {
                if (string.Equals(_evaluator, value, StringComparison.Ordinal)) return;
                _evaluator = value;
                OnPropertyChanged();
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                if (string.Equals(_value, value, StringComparison.Ordinal)) return;
                _value = value;
                OnPropertyChanged();
            }
        }

        public bool RoomValuesChecked
        {
            get { return _isRoomValuesChecked; }
            set
            {
                if (_isRoomValuesChecked == value) return;
                _isRoomValuesChecked = value;
                OnPropertyChanged();
            }
        }

        public bool IsValueTextBoxEnabled
        {
            get { return _isValueTextBoxEnabled; }
            set
            {
                if (_isValueTextBoxEnabled == value) return;
                _isValueTextBoxEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly == value) return;
                _isReadOnly = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter is public, so callers can replace the command built in the constructor.
        /// </summary>
        public ICommand UseRoomValuesCheckedCommand
        {
            get { return _command; }
            set
            {
                if (Equals(_command, value)) return;
                _command = value;
                OnPropertyChanged();
            }
        }

        #endregion Getters/Setters

        #region Constructors

        public ScheduleFilterViewModel() : base()
        {
            UseRoomValuesCheckedCommand = new RelayCommand(UseRoomValuesChecked);
        }

        #endregion Constructors

        #region ICommand Methods
        /// <summary>
        /// The box is enabled only when both IsReadOnly and RoomValuesChecked are false; a
        /// read-only filter with room values unchecked still gets a disabled box. The command
        /// argument is ignored, and the result depends on the flag values at the moment of the
        /// call.
        /// </summary>
        void UseRoomValuesChecked(object obj)
        {
            if (IsReadOnly || _isRoomValuesChecked)
            {
                IsValueTextBoxEnabled = false;
            }
            else
            {
                IsValueTextBoxEnabled = true;
            }
        }

        #endregion
    }
}
