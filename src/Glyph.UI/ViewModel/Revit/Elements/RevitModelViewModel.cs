/*
 * Model item that carries the collections of levels, scope boxes and rooms supplied by its
 * creator.
 */
using System.Collections.ObjectModel;

namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public partial class RevitModelViewModel : ElementViewModel
    {
        /// <summary>
        /// An ElementId of 0 marks the active document, and any other id marks a different model.
        /// </summary>
        public bool IsActiveDocument => ElementId.Equals(0);


        public RevitModelViewModel(string docName, int elementId, string name, string uniqueId,
            ObservableCollection<ElementViewModel> levels,
            ObservableCollection<ElementViewModel> scopeBoxes,
            ObservableCollection<ElementViewModel> rooms) : base(docName, elementId, uniqueId, name)
        {
            Levels = new ObservableCollection<ElementViewModel>();
            ScopeBoxes = new ObservableCollection<ElementViewModel>();
            Rooms = new ObservableCollection<ElementViewModel>();
            // The passed collections are stored as given, so a null argument leaves that property
            // null.
            Levels = levels;
            ScopeBoxes = scopeBoxes;
            Rooms = rooms;
        }



        public override string ToString()
        {
            return ElementName;
        }



        /// <summary>
        /// Only another RevitModelViewModel with the same ElementId is equal. The hash matches
        /// this.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is RevitModelViewModel e)
                return e.ElementId.Equals(ElementId);
            return false;
        }

        public override int GetHashCode()
        {
            return ElementId;
        }
    }
}
