/*
 * Holds one shared instance, reached through Instance, with the active document's version, its
 * project name and the element lists that task settings pick from. The constructor is private, so
 * every page and view model reads and fills the same collections. Every collection except
 * SupportedCategories is get-only, so a binding's collection object is never swapped out.
 * SupportedCategories, which has a setter, is the only one that can be replaced whole.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModel.State
{
    /// <summary>
    /// What the UI lists of the active document: its categories and the elements the tasks pick from.
    /// </summary>
    public sealed partial class RevitStateViewModel
    {
        /// <summary>
        /// Built once by the static initializer; the private constructor rules out any other
        /// instance.
        /// </summary>
        public static RevitStateViewModel Instance { get; } = new RevitStateViewModel();

        private RevitStateViewModel()
        {
        }

        public string RevitVersion { get; set; }
        public string CurrentProjectName { get; set; }

        public ObservableCollection<CategoryViewModel> Categories { get; } = new ObservableCollection<CategoryViewModel>();
        /// <summary>The document's categories that the dimension task supports.</summary>
        public ObservableCollection<CategoryViewModel> SupportedCategories { get; set; } = new ObservableCollection<CategoryViewModel>();

        public ObservableCollection<ElementViewModel> Levels { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> ScopeBoxes { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> Rooms { get; } = new ObservableCollection<ElementViewModel>();
        /// <summary>
        /// A DimensionCategoryViewModel takes its dimension style from this list by unique id and
        /// falls back to the first entry, so the list should be filled before those view models are
        /// built.
        /// </summary>
        public ObservableCollection<ElementViewModel> DimensionTypes { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> Views { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> ViewTemplates { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> ViewFamilyTypes { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> Schedules { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> Legends { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> Sheets { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> TitleBlocks { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> Phases { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> ViewportTypes { get; } = new ObservableCollection<ElementViewModel>();
        public ObservableCollection<ElementViewModel> Assemblies { get; } = new ObservableCollection<ElementViewModel>();

        /// <summary>The host model and its linked models.</summary>
        public ObservableCollection<RevitModelViewModel> RevitModelsInDocument { get; } = new ObservableCollection<RevitModelViewModel>();
        /// <summary>
        /// Pairs each category id with its parameters. Because it is a list of tuples, finding one
        /// category's parameters takes a scan, not a keyed lookup, and nothing stops the same id
        /// from appearing twice.
        /// </summary>
        public ObservableCollection<(int CategoryId, List<ParameterViewModel> Parameters)> CategoryAndParameters { get; } =
            new ObservableCollection<(int CategoryId, List<ParameterViewModel> Parameters)>();
        public ObservableCollection<TagCategoryViewModel> TagCategories { get; } = new ObservableCollection<TagCategoryViewModel>();
    }
}
