/*
 * Holds one log entry as bindable text and status values for display, either for an element action
 * or for an app-level action. Each property setter stores its value and calls OnPropertyChanged
 * only when the value really changes. Two constructors fill the properties through those setters,
 * so building an entry also raises change notifications. Enum inputs are turned into their
 * description text with EnumUtil.GetDescription before they are stored.
 */
using System;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Core;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.UI.ViewModel;

namespace RalveZo.Glyph.UI.Controls.Selection
{
    public class GlyphLogViewModel : BaseViewModel
    {
        /// <summary>
        /// The string setters compare ordinally, so "Abc" replacing "abc" still counts as a change,
        /// while assigning null over null is skipped.
        /// </summary>
        public string LogId
        {
            get => _logId;
            set
            {
                if (string.Equals(_logId, value, StringComparison.Ordinal)) return;
                _logId = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        public string TaskName
        {
            get => _taskName;
            set
            {
                if (string.Equals(_taskName, value, StringComparison.Ordinal)) return;
                _taskName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Status and PropertyStatus compare with ==, so assigning an equal status raises no
        /// notification.
        /// </summary>
        public Status Status
        {
            get => _status;
            set
            {
                if (_status == value) return;
                _status = value;
                OnPropertyChanged();
            }
        }

        public Status PropertyStatus
        {
            get => _propertyStatus;
            set
            {
                if (_propertyStatus == value) return;
                _propertyStatus = value;
                OnPropertyChanged();
            }
        }

        public string ElementAction
        {
            get => _elementAction;
            set
            {
                if (string.Equals(_elementAction, value, StringComparison.Ordinal)) return;
                _elementAction = value;
                OnPropertyChanged();
            }
        }

        public string ElementId
        {
            get => _elementId;
            set
            {
                if (string.Equals(_elementId, value, StringComparison.Ordinal)) return;
                _elementId = value;
                OnPropertyChanged();
            }
        }

        public string Notes
        {
            get => _notes;
            set
            {
                if (string.Equals(_notes, value, StringComparison.Ordinal)) return;
                _notes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The date and time are kept as text exactly as passed in and are not parsed; inside this
        /// class the name DateTime means this property, not System.DateTime.
        /// </summary>
        public string DateTime
        {
            get => _dateTime;
            set
            {
                if (string.Equals(_dateTime, value, StringComparison.Ordinal)) return;
                _dateTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Used for element-level entries. LogId takes elementId and ElementId takes
        /// elementIdSecondary. Title and subtitle go to TaskName and Name, while globalStatus goes
        /// to Status and status to PropertyStatus.
        /// </summary>
        public GlyphLogViewModel(string elementId, string elementIdSecondary, string title, string subtitle, Status globalStatus,
            Status status, ElementAction elementAction, string notes, string dateTimeTitle)
        {
            LogId = elementId;
            ElementId = elementIdSecondary;
            // Only the title is null-coalesced, so TaskName is never null here, while Name, Notes
            // and DateTime may be.
            TaskName = title ?? string.Empty;
            Name = subtitle;
            Status = globalStatus;
            PropertyStatus = status;
            // The enum is stored as its description text, so bindings show that text and not the
            // enum value.
            ElementAction = EnumUtil.GetDescription(elementAction);
            Notes = notes;
            DateTime = dateTimeTitle;
        }

        /// <summary>
        /// Used for app-level entries. LogId, ElementId and ElementAction keep their null defaults,
        /// and PropertyStatus keeps the default Status value.
        /// </summary>
        public GlyphLogViewModel(AppAction appAction, string name, string notes, Status status, string dateTimeTitle)
        {
            TaskName = EnumUtil.GetDescription(appAction);
            Name = name;
            Status = status;
            Notes = notes;
            DateTime = dateTimeTitle;
        }

        #region Objects

        /// <summary>
        /// Every backing field starts at its default, so constructor assignments of non-null values
        /// trip the change check and raise OnPropertyChanged.
        /// </summary>
        private string _logId;
        private string _name;
        private string _taskName;
        private Status _status;
        private Status _propertyStatus;
        private string _elementAction;
        private string _elementId;
        private string _notes;
        private string _dateTime;

        #endregion Objects
    }
}
