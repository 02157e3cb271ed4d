/*
 * A view family type entry that extends RevitViewViewModel with the type text given at
 * construction. Equality and the hash rest on ElementId alone, so two entries with the same id but
 * different names or type text match.
 */
using Autodesk.Revit.DB;
using RalveZo.Glyph.UI.ViewModels.Revit.Views;
using System;

namespace RalveZo.Glyph.UI.ViewModels.Revit.Elements
{
    public class ViewFamilyTypeViewModel : RevitViewViewModel
    {
        #region Fields

        private string _viewFamilyType;

        #endregion Fields

        #region Getters/Setters

        public string ViewFamilyType
        {
            get { return _viewFamilyType; }
            set
            {
                if (string.Equals(_viewFamilyType, value, StringComparison.Ordinal)) return;
                _viewFamilyType = value;
                OnPropertyChanged();
            }
        }

        #endregion Getters/Setters

        #region Constructors

        /// <summary>
        /// The base receives the name first and the id second, the reverse of this constructor's
        /// order.
        /// </summary>
        public ViewFamilyTypeViewModel(int elementId, string familyName, string uniqueId, string viewFamilyType)
            : base(familyName, elementId, uniqueId)
        {
            ViewFamilyType = viewFamilyType;
        }

        #endregion Constructors

        #region Overridden Methods

        public override string ToString()
        {
            return ElementName;
        }

        /// <summary>
        /// Only another ViewFamilyTypeViewModel can be equal; GetHashCode returns the same id,
        /// keeping the pair consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            var vm = obj as ViewFamilyTypeViewModel;
            return (vm != null && ElementId.Equals(vm.ElementId));
        }

        public override int GetHashCode()
        {
            return ElementId;
        }

        #endregion Overridden Methods
    }
}
