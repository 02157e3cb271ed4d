/*
 * Edits the sheet-packing task's settings: the item and overflow options, the set of packing
 * layouts and the one that is selected. The constructor restores these from stored settings. When
 * no layouts are stored, it uses the pre-made ones, and it reselects the stored layout by Guid.
 * CreateNewSheetPackLayout lets the user add a layout. GetCommandSettings first writes each layout
 * view model's zone edits back into its layout model, then packs every layout, the selection and
 * the sheet-group mapping into new settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Settings.SheetSchema;
using RalveZo.Glyph.Model.Utilities;
using RalveZo.Glyph.UI.ViewModel.SheetSchema;
using RalveZo.Glyph.UI.ViewModel.SheetSchema.SheetGrouping;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Sheets;

public partial class TaskSheetPackSettingsViewModel : BaseCommandSettingViewModel
    {
        public TaskSheetPackSettingsViewModel(SheetPackSettings sheetPackSettings)
        {
            // The collection must exist before CreateAllSheetPackLayoutsViewModels runs, because
            // that method clears it before returning a replacement.
            this.AllSheetPackingLayoutsVM = new ObservableCollection<SheetPackLayoutViewModel>();

            this.SheetPackItemSettingSelected = sheetPackSettings.SheetPackItemSetting;
            this.SheetPackOverflowSettingSelected = sheetPackSettings.SheetPackOverflowSetting;
            //Find and set all the potenital layouts that could be assigned
            this.AllSheetPackingLayoutsVM = CreateAllSheetPackLayoutsViewModels(sheetPackSettings.AllSheetPackLayoutsCreated);

            //Retirive the current sheetPackLayout assigned
            this.SelectedSheetPackLayoutVM = SetSelectedSheetPackLayoutViewModel(sheetPackSettings.SelectedSheetPackLayout);
            _selectedSheetPackLayoutVM = this.SelectedSheetPackLayoutVM;
        }


        public ObservableCollection<SheetPackLayoutViewModel> CreateAllSheetPackLayoutsViewModels(
            List<SheetPackLayout> storedSheetPackLayouts)
        {
            // The current collection is cleared, but the result is a new collection that the
            // caller must assign.
            AllSheetPackingLayoutsVM.Clear();

            // Both a null list and an empty list fall back to the pre-made layouts, so the result
            // is empty only if those are empty too.
            var sheetPackingLayouts = storedSheetPackLayouts ?? SheetPackLayout.CreatePreMadeSheetPackLayouts();

            // LINQ extension method to check if any items in the list
            if (!sheetPackingLayouts.Any())
                sheetPackingLayouts = SheetPackLayout.CreatePreMadeSheetPackLayouts();


            var sheetPackLayouts = new ObservableCollection<SheetPackLayoutViewModel>();

            DebugLogger.Log($"allSheetPackLayouts.Count() {sheetPackingLayouts.Count()}");

            //loop through the layouts
            foreach (SheetPackLayout sheetPackLayout in sheetPackingLayouts)
            {
                sheetPackLayouts.Add(new SheetPackLayoutViewModel(sheetPackLayout));
            }

            return sheetPackLayouts;
        }
        

        private SheetPackLayoutViewModel SetSelectedSheetPackLayoutViewModel(SheetPackLayout storedSelectedSheetPackLayout)
        {
            // With no stored selection, the first layout is used, or null if there are none.
            if (storedSelectedSheetPackLayout == null)
            {
                DebugLogger.Log("SetSelectedSheetPackLayoutViewModel First one was selected");
                return this.AllSheetPackingLayoutsVM.FirstOrDefault();
            }

            DebugLogger.Log($"storedSelectedSheetPackLayout GUID {storedSelectedSheetPackLayout.Guid}");
            DebugLogger.Log($"AllSheetPackingLayoutsVM COUNT:  {this.AllSheetPackingLayoutsVM.Count}");
            foreach (var item in AllSheetPackingLayoutsVM)
            {
                DebugLogger.Log($"layouts {item.Layout.Name}: GUID {item.Layout.Guid}");
            }
            // Layouts are matched by Guid. A stored layout that is no longer in the list falls
            // back to the first one.
            return this.AllSheetPackingLayoutsVM.FirstOrDefault(x => x.Layout.Guid.Equals(storedSelectedSheetPackLayout.Guid))
                ?? this.AllSheetPackingLayoutsVM.FirstOrDefault();
        }


        public void CreateNewSheetPackLayout()
        {
            try
            {
                // A new layout starts with two columns and default settings for each of its zone
                // panels, and it becomes the selected layout.
                SheetPackLayout createdLayout = SheetPackLayout.CreateColumnSheetPackLayout(2);
                createdLayout.NewZonesAndSettings = SheetPackLayout.CreateDefaultZoneSettings(createdLayout.ZonePanels);

                SheetPackLayoutViewModel sheetPackLayoutViewModel = new SheetPackLayoutViewModel(createdLayout);
                this.AllSheetPackingLayoutsVM.Add(sheetPackLayoutViewModel);
                this.SelectedSheetPackLayoutVM = sheetPackLayoutViewModel;
            }
            catch (Exception)
            {
            }

        }

        protected override IGlyphTaskSettings GetCommandSettings()
        {
            foreach (var layoutModel in this.AllSheetPackingLayoutsVM)
            {
                // Zone edits are saved into each layout model before the layouts are collected
                // below; otherwise the saved layouts would carry their earlier zones.
                layoutModel.SaveZonesAndSettingsToLayout();
                DebugLogger.Log($"GetCommandSettings Columns {layoutModel.Layout.Columns}");
                DebugLogger.Log($"GetCommandSettings ZonePanels Count {layoutModel.Layout.ZonePanels.Count}");
                DebugLogger.Log($"GetCommandSettings zonepanelSettings Count {layoutModel.Layout.NewZonesAndSettings.Count}");

            }

            return new SheetPackSettings
            {
                SheetPackItemSetting = this.SheetPackItemSettingSelected,
                SheetPackOverflowSetting = this.SheetPackOverflowSettingSelected,
                SelectedSheetPackLayout = this.SelectedSheetPackLayoutVM.Layout,
                AllSheetPackLayoutsCreated = this.AllSheetPackingLayoutsVM.Select(s => s.Layout).ToList(),
                GroupSheetsWithViewsIds = SheetGroupSetCollectionViewModel.SaveGroupSheetsWithViewsMapper(SheetGroupViewModelSetCollection)

            };
        }




    }
