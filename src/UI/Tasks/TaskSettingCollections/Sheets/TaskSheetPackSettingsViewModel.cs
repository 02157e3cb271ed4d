/*
 * Edits the sheet pack settings of a task: a list of pack layouts, the item and overflow modes,
 * and a mapping of sheets to views. The constructor wraps the stored settings in view models.
 * GetCommandSettings writes every layout back and builds a new settings object. Two selections are
 * kept: the public SelectedSheetPackLayoutVM that the UI binds to, and a private committed copy
 * that Cancel restores and that Finish replaces while in edit mode. EditLayout, set by the Edit
 * and Create commands, tells FinishSheetPackLayout whether an incoming layout replaces the
 * committed one or is added as a new entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.Core.CommandSettings;
using RalveZo.Glyph.Core.CommandSettings.Sheets;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.Logger;
using RalveZo.Glyph.Core.Settings.SheetSchema;
using RalveZo.Glyph.UI.ViewModels.SheetSchema;
using RalveZo.Glyph.UI.ViewModels.SheetSchema.SheetGrouping;
using RalveZo.Glyph.UI.Controls.Selection;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;

namespace RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Sheets
{
    public class TaskSheetPackSettingsViewModel : BaseCommandSettingViewModel
    {
        #region Properties
        public ObservableCollection<SheetPackLayoutViewModel> AllSheetPackingLayoutsVM { get; }
        
        private SheetPackLayoutViewModel _selectedSheetPackLayoutViewModel;
        public SheetPackLayoutViewModel SelectedSheetPackLayoutVM
        {
            get => _selectedSheetPackLayoutViewModel;
            set
            {
                if (Equals(_selectedSheetPackLayoutViewModel, value)) return;
                _selectedSheetPackLayoutViewModel = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Backing field for the private committed selection below; it is kept apart from the
        /// public selection so a layout the user browses to is not taken as the working layout
        /// until it is saved or finished.
        /// </summary>
        private SheetPackLayoutViewModel __selectedSheetPackLayoutVM;
        /// <summary>
        /// Committed selection: set from the constructor, UpdateSelectedSheetPackLayout, Save and
        /// Finish, and read by Cancel to undo a browse and by Finish in edit mode as the view model
        /// whose Layout is replaced.
        /// </summary>
        private SheetPackLayoutViewModel _selectedSheetPackLayoutVM
        {
            get => __selectedSheetPackLayoutVM;
            set
            {
                if (Equals(__selectedSheetPackLayoutVM, value)) return;
                __selectedSheetPackLayoutVM = value;
                OnPropertyChanged();
            }
        }
        
        private Core.Enums.SheetPackItemSetting _sheetPackItemSetting;
        public Core.Enums.SheetPackItemSetting SheetPackItemSettingSelected
        {
            get => _sheetPackItemSetting;
            set
            {
                if (_sheetPackItemSetting == value) return;
                _sheetPackItemSetting = value;
                OnPropertyChanged();
            }
        }

        private Core.Enums.SheetPackOverflowSetting _sheetPackOverflowSetting;
        public Core.Enums.SheetPackOverflowSetting SheetPackOverflowSettingSelected
        {
            get => _sheetPackOverflowSetting;
            set
            {
                if (_sheetPackOverflowSetting == value) return;
                _sheetPackOverflowSetting = value;
                OnPropertyChanged();
            }
        }

        public ICommand UpdateToNewSheetPackLayoutCommand { get; }
        
        public ICommand CreateNewSheetPackLayoutCommand { get; }
        
        public ICommand DeleteSheetPackLayoutCommand { get; }
        
        public ICommand EditSheetPackLayoutCommand { get; }
        
        public ICommand FinishSheetPackLayoutCommand { get; }
        
        public ICommand SaveSheetPackLayoutSettingsCommand { get; }
        
        public ICommand CancelSheetPackLayoutCommand { get; }

        /// <summary>
        /// True after the Edit command and false after the Create command; FinishSheetPackLayout
        /// reads it to choose between replacing and adding.
        /// </summary>
        private bool _editLayout;
        public bool EditLayout
        {
            get => _editLayout;
            set
            {
                if (_editLayout == value) return;
                _editLayout = value;
                OnPropertyChanged();
            }
        }

        private SheetGroupSetCollectionViewModel _sheetGroupViewModelSetCollection;
        public SheetGroupSetCollectionViewModel SheetGroupViewModelSetCollection
        {
            get => _sheetGroupViewModelSetCollection;
            set
            {
                if (Equals(_sheetGroupViewModelSetCollection, value)) return;
                _sheetGroupViewModelSetCollection = value;
                OnPropertyChanged();
            }
        }

        public ICommand MapSheetsWithViewsCommand { get; }
        #endregion
        
        #region Constructor
        public TaskSheetPackSettingsViewModel(SheetPackSettings sheetPackSettings)
        {
            this.AllSheetPackingLayoutsVM = new ObservableCollection<SheetPackLayoutViewModel>();
            
            // Two commands take the command parameter directly (the layout view model, the
            // finished layout and the task view model); the others ignore it.
            this.UpdateToNewSheetPackLayoutCommand = new RelayCommand(UpdateSelectedSheetPackLayout);
            this.CreateNewSheetPackLayoutCommand = new RelayCommand(x => CreateNewSheetPackLayout());
            this.DeleteSheetPackLayoutCommand = new RelayCommand(x => DeleteSheetPackLayout());
            this.EditSheetPackLayoutCommand = new RelayCommand(x => EditSheetPackLayout());
            this.FinishSheetPackLayoutCommand = new RelayCommand(FinishSheetPackLayout);
            this.CancelSheetPackLayoutCommand = new RelayCommand(x => CancelPackLayoutCreation());
            this.SaveSheetPackLayoutSettingsCommand = new RelayCommand(x => SaveSheetPackLayoutSettings());
            this.MapSheetsWithViewsCommand = new RelayCommand(CreateSheetGroupViewModelSet);

            // The enum settings are copied first, and the layouts are loaded before the selection,
            // because SetSelectedSheetPackLayoutViewModel searches AllSheetPackingLayoutsVM.
            this.SheetPackItemSettingSelected = sheetPackSettings.SheetPackItemSetting;
            this.SheetPackOverflowSettingSelected = sheetPackSettings.SheetPackOverflowSetting;
            // CreateAllSheetPackLayoutsViewModels clears the collection created above and returns
            // a new collection, which replaces it here.
            this.AllSheetPackingLayoutsVM = CreateAllSheetPackLayoutsViewModels(sheetPackSettings.AllSheetPackLayoutsCreated);
            this.SelectedSheetPackLayoutVM = SetSelectedSheetPackLayoutViewModel(sheetPackSettings.SelectedSheetPackLayout);
            // Starts the committed selection equal to the visible one, so Cancel before any change
            // keeps the loaded layout.
            this._selectedSheetPackLayoutVM = SelectedSheetPackLayoutVM;
        }
        
        /// <summary>
        /// Matches the stored layout by Guid, not by reference, because the view models wrap
        /// freshly loaded layout objects. A null stored layout, or a Guid found in no entry, falls
        /// back to the first entry, and that is null when the list is empty. Example: stored Guid B
        /// with entries A, B, C selects B; stored Guid D selects A.
        /// </summary>
        private SheetPackLayoutViewModel SetSelectedSheetPackLayoutViewModel(SheetPackLayout storedSelectedSheetPackLayout)
        {
            return storedSelectedSheetPackLayout == null
                ? AllSheetPackingLayoutsVM.FirstOrDefault()
                : AllSheetPackingLayoutsVM.FirstOrDefault(x => x.Layout.Guid.Equals(storedSelectedSheetPackLayout.Guid)) ?? AllSheetPackingLayoutsVM.FirstOrDefault();
        }
        #endregion
        
        #region Methods
        /// <summary>
        /// Sets only the committed selection; the visible SelectedSheetPackLayoutVM is left as
        /// bound. Any parameter that is not a layout view model is ignored.
        /// </summary>
        public void UpdateSelectedSheetPackLayout(object o)
        {
            try
            {
                if (!(o is SheetPackLayoutViewModel newSheetPackLayoutVm)) return;
                _selectedSheetPackLayoutVM = newSheetPackLayoutVm;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clearing EditLayout means the next FinishSheetPackLayout adds its layout as a new entry
        /// instead of overwriting the committed one.
        /// </summary>
        private void CreateNewSheetPackLayout()
        {
            try
            {
                EditLayout = false;
            }
            catch (Exception)
            {
            }
        }
        
        private void DeleteSheetPackLayout()
        {
            try
            {
                // At least one layout is always left, so GetCommandSettings has a selected layout
                // to read.
                if (AllSheetPackingLayoutsVM.Count == 1)
                {
                    MainWindow.OpenSnackBar("Last layout cannot be deleted.", ReportType.Notification);
                    return;
                }

                // After removal the first remaining entry is selected; the committed selection is
                // not changed here.
                AllSheetPackingLayoutsVM.Remove(SelectedSheetPackLayoutVM);
                SelectedSheetPackLayoutVM = AllSheetPackingLayoutsVM.FirstOrDefault();
            }
            catch (Exception)
            {
            }
        }

        private void EditSheetPackLayout()
        {
            try
            {
                // The flag is set before saving, so it stays on even if the save throws, since the
                // exception is swallowed below.
                EditLayout = true;
                // Writes the current zones and settings into the layout model before editing, so
                // the editor starts from the latest state.
                SelectedSheetPackLayoutVM.SaveZonesAndSettingsToLayout();
            }
            catch (Exception)
            {
            }
        }

        private void SaveSheetPackLayoutSettings()
        {
            try
            {
                // Saves the committed layout and the visible one, then makes the visible one
                // committed. When both refer to the same view model it is saved twice.
                _selectedSheetPackLayoutVM.SaveZonesAndSettingsToLayout();
                SelectedSheetPackLayoutVM.SaveZonesAndSettingsToLayout();
                _selectedSheetPackLayoutVM = SelectedSheetPackLayoutVM;
            }
            catch (Exception)
            {
            }
        }

        private void FinishSheetPackLayout(object o)
        {
            try
            {
                // Parameters that are not a SheetPackLayout are ignored.
                if (!(o is SheetPackLayout sheetPackLayout)) return;

                if (EditLayout)
                {
                    // Edit mode: the edited layout replaces the model inside the committed view
                    // model, and that view model becomes the visible selection again.
                    _selectedSheetPackLayoutVM.Layout = sheetPackLayout;
                    SelectedSheetPackLayoutVM = _selectedSheetPackLayoutVM;
                    GlyphLogger.Log(new AppLog
                    {
                        Status = Status.Success,
                        AppAction = AppAction.SheetPackLayoutEdited,
                    });
                }
                else
                {
                    // Create mode: the new layout is wrapped, appended, and made both visible and
                    // committed, so a later Cancel returns to it.
                    var sheetPackLayoutVM = new SheetPackLayoutViewModel(sheetPackLayout);
                    AllSheetPackingLayoutsVM.Add(sheetPackLayoutVM);
                    SelectedSheetPackLayoutVM = sheetPackLayoutVM;
                    _selectedSheetPackLayoutVM = SelectedSheetPackLayoutVM;
                    GlyphLogger.Log(new AppLog
                    {
                        Status = Status.Success,
                        AppAction = AppAction.SheetPackLayoutAdded,
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the SheetPackLayoutAdded action in both edit and create
                // mode; the exception text goes in Notes.
                GlyphLogger.Log(new AppLog()
                {
                    Status = Status.Failed,
                    AppAction = AppAction.SheetPackLayoutAdded,
                    Notes = ex.ToString()
                });
            }
        }

        private void CancelPackLayoutCreation()
        {
            try
            {
                // Undoes browsing by restoring the visible selection to the last committed layout.
                SelectedSheetPackLayoutVM = _selectedSheetPackLayoutVM;
            }
            catch (Exception)
            {
            }
        }
        
        private void CreateSheetGroupViewModelSet(object o)
        {
            try
            {
                // The task view model supplies its selectable element lists: the first is read as
                // sheets and the last as views. With a single list, both are the same list.
                if (!(o is GlyphTaskViewModel taskViewModel)) return;
                
                var sheetSelectableElementList = taskViewModel.SelectableElementsLists.FirstOrDefault();
                // Both lists need at least one selected item; otherwise a snackbar is shown, the
                // dialog is closed and the current collection stays as it is.
                if (sheetSelectableElementList == null || !sheetSelectableElementList.FilteredElementViewModels.Any(x => x.IsSelected))
                {
                    MainWindow.OpenSnackBar("Select at least one 1 sheet", ReportType.Notification);
                    MainWindow.CloseDialog();
                    return;
                }

                var viewSelectableElementList = taskViewModel.SelectableElementsLists.LastOrDefault();
                if (viewSelectableElementList == null || !viewSelectableElementList.FilteredElementViewModels.Any(x => x.IsSelected))
                {
                    MainWindow.OpenSnackBar("Select at least one 1 view", ReportType.Notification);
                    MainWindow.CloseDialog();
                    return;
                }

                // Only selected items from the filtered view models count, so items hidden by a
                // filter are left out.
                var sheets = sheetSelectableElementList
                .FilteredElementViewModels
                .Where(x => x.IsSelected)
                .Select(x => x.ElementViewModel)
                .ToList();

                var views = viewSelectableElementList
                    .FilteredElementViewModels
                    .Where(x => x.IsSelected)
                    .Select(x => x.ElementViewModel)
                    .ToList();

                // The previous collection is passed into the new one, which then replaces it and
                // raises PropertyChanged for the binding.
                SheetGroupViewModelSetCollection = new SheetGroupSetCollectionViewModel(sheets, views, SheetGroupViewModelSetCollection);
            }
            catch (Exception)
            {
                
            }
        }
        
        protected override IGlyphTaskSettings GetCommandSettings()
        {
            // Each layout view model first writes its zones and settings into its Layout, so the
            // Layout objects read below are up to date.
            foreach (var layout in AllSheetPackingLayoutsVM)
            {
                layout.SaveZonesAndSettingsToLayout();
            }
                
            return new SheetPackSettings()
            {
                SheetPackItemSetting = this.SheetPackItemSettingSelected,
                SheetPackOverflowSetting = this.SheetPackOverflowSettingSelected,
                SelectedSheetPackLayout = this.SelectedSheetPackLayoutVM.Layout,
                AllSheetPackLayoutsCreated = this.AllSheetPackingLayoutsVM.Select(s => s.Layout).ToList(),
                GroupSheetsWithViewsIds = SheetGroupSetCollectionViewModel.SaveGroupSheetsWithViewsMapper(SheetGroupViewModelSetCollection)
            };
        }
        
        /// <summary>
        /// Builds one view model per layout, in order. A null or empty stored list is replaced by
        /// the premade layouts, so the result is never empty unless the premade list is empty.
        /// </summary>
        internal ObservableCollection<SheetPackLayoutViewModel> CreateAllSheetPackLayoutsViewModels(List<SheetPackLayout> storedSheetPackLayouts)
        {
            // Clears the collection held at the time of the call; callers get a separate new
            // collection back.
            AllSheetPackingLayoutsVM.Clear();

            var layouts = storedSheetPackLayouts ?? SheetPackLayout.CreatePreMadeSheetPackLayouts();
            layouts = layouts.Any() ? layouts : SheetPackLayout.CreatePreMadeSheetPackLayouts();
            
            var sheetPackLayoutsVms = new ObservableCollection<SheetPackLayoutViewModel>();
            foreach (var sheetPackLayout in layouts)
            {
                sheetPackLayoutsVms.Add(new SheetPackLayoutViewModel(sheetPackLayout));
            }

            return sheetPackLayoutsVms;
        }
        #endregion
    }
}
