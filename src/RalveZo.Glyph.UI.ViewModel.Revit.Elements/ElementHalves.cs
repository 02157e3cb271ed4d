/*
 * Adds fields to several element view models: a dimension type's name, a level's elevation, a
 * linked element's model name, a room's number, and the names of view family and viewport types. A
 * Revit model view model also keeps its own levels, scope boxes and rooms.
 */
using System.Collections.ObjectModel;

namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public partial class DimensionTypeViewModel
    {
        public string DimensionTypeName { get; set; }
    }

    public partial class LevelViewModel
    {
        public double Elevation { get; set; }
    }

    public partial class LinkedElementViewModel
    {
        public string LinkedModelName { get; set; }
    }

    public partial class RevitModelViewModel
    {
        /// <summary>The model's levels, scope boxes and rooms, for picking elements of a linked model.</summary>
        public ObservableCollection<ElementViewModel> Levels { get; set; }
        public ObservableCollection<ElementViewModel> ScopeBoxes { get; set; }
        public ObservableCollection<ElementViewModel> Rooms { get; set; }
    }

    public partial class RoomViewModel
    {
        public string RoomNumber { get; set; }
    }

    public partial class ViewFamilyTypeViewModel
    {
        public string ViewFamilyType { get; set; }
    }

    public partial class ViewportTypeViewModel
    {
        public string ViewportType { get; set; }
    }
}
