using System.Collections.ObjectModel;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.UI.ViewModel.SheetSchema;
using RalveZo.Glyph.UI.ViewModel.SheetSchema.SheetGrouping;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Sheets
{
    public partial class TaskSheetPackSettingsViewModel
    {
        private SheetPackLayoutViewModel _selectedSheetPackLayoutVM;

        public ObservableCollection<SheetPackLayoutViewModel> AllSheetPackingLayoutsVM { get; set; }
        public SheetPackLayoutViewModel SelectedSheetPackLayoutVM { get; set; }
        public SheetPackItemSetting SheetPackItemSettingSelected { get; set; }
        public SheetPackOverflowSetting SheetPackOverflowSettingSelected { get; set; }
        /// <summary>The views placed per sheet when the pack groups sheets with views; none until the page maps them.</summary>
        public SheetGroupSetCollectionViewModel SheetGroupViewModelSetCollection { get; set; }
    }
}
