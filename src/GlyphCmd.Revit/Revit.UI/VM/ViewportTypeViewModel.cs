/*
 * Holds a Revit viewport type as a view model, keeping its view family type name in a
 * change-notifying property and matching instances by element id.
 */
using Autodesk.Revit.DB;
using System;

namespace RalveZo.Glyph.UI.ViewModels.Revit.Elements
{
    public class ViewportTypeViewModel : ElementTypeViewModel
    {
        #region Fields

        private string _viewportType;

        #endregion Fields

        #region Getters/Setters

        public string ViewportType
        {
            get { return _viewportType; }
            set
            {
                // Ordinal comparison returns early on an identical value, including null over
                // null; a difference only in letter case still notifies.
                if (string.Equals(_viewportType, value, StringComparison.Ordinal)) return;
                _viewportType = value;
                OnPropertyChanged();
            }
        }

        #endregion Getters/Setters

        #region Constructors

        public ViewportTypeViewModel(int elementId, string familyName, string uniqueId, string viewFamilyType) : base(viewFamilyType, familyName, elementId, uniqueId)
        {
            // Uses the setter rather than the field, so construction raises a change unless
            // viewFamilyType is null.
            ViewportType = viewFamilyType;
        }

        #endregion Constructors

        #region Overridden Methods

        public override string ToString()
        {
            return ElementName;
        }

        /// <summary>
        /// Names are ignored, so matching element ids make instances equal; GetHashCode returns
        /// that id to stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            var vm = obj as ViewportTypeViewModel;
            return (vm != null && ElementId.Equals(vm.ElementId));
        }

        public override int GetHashCode()
        {
            return ElementId;
        }

        #endregion Overridden Methods

    }
}
