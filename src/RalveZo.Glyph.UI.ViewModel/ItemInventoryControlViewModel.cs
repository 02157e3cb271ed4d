using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RalveZo.Glyph.UI.ViewModel
{
    /// <summary>
    /// The tasks and bundles of the document as the UI lists them, and what the user is about to add.
    /// </summary>
    public partial class ItemInventoryControlViewModel
    {
        private static readonly ItemInventoryControlViewModel instance;

        private List<GlyphTaskViewModel> _selectedTaskForAddingToBundle = new List<GlyphTaskViewModel>();
        private List<GlyphItemViewModel> _selectedTasksBundleForExport = new List<GlyphItemViewModel>();
        private ObservableCollection<ItemActions> _ActiveItemActions = new ObservableCollection<ItemActions>();
        private ObservableCollection<TaskObjects> _ActiveTaskObjects = new ObservableCollection<TaskObjects>();
        private ObservableCollection<TaskReference> _ActiveTaskReferences = new ObservableCollection<TaskReference>();
        private ItemActions _SelectedItemAction;
        private TaskObjects _SelectedTaskObject;
        private TaskReference _SelectedTaskReference;

        public ObservableCollection<GlyphItemViewModel> CurrentGlyphItemViewModels { get; } = new ObservableCollection<GlyphItemViewModel>();
        public bool SearchIsToggle { get; set; }
        public string SearchText { get; set; }
        /// <summary>The names given to a bundle or task the user creates.</summary>
        public string NewBundleName { get; set; } = "New Bundle";
        public string NewTaskName { get; set; } = "New Task";
        /// <summary>The task or bundle whose properties the older task list shows.</summary>
        public GlyphItemViewModel ActiveGlyphItemViewModel { get; set; }
    }
}
