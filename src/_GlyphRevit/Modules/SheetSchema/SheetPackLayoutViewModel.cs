/*
 * Edits one sheet pack layout as a set of zone view models that a preview canvas draws.
 * CreateZoneViewModelsFromData rebuilds the zones from the layout: it clones the layout into grid
 * data, pairs each zone with its stored settings by position and converts spacings for display.
 * SaveZonesAndSettingsToLayout goes the other way and writes the pairs back to the layout. Every
 * zone is sized against the shared ParentBorderWidth. Commands that take a double width either
 * resize the existing zones or rebuild them from the layout. A width below 1 yields no zones, so
 * zones are rebuilt once the canvas reports its measured width.
 */
using System.Windows;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.Models;
using RalveZo.Glyph.Core.Settings.SheetSchema;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.UI.Controls.SheetSchema.Editor;
using RalveZo.Glyph.UI.Filters;
using RalveZo.Glyph.UI.State;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Glyph.UI.ViewModels.SheetSchema.Zones;
using RalveZo.Revit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace RalveZo.Glyph.UI.ViewModels.SheetSchema
{
    public class SheetPackLayoutViewModel : BaseViewModel
    {
        #region Private Fields

        private SheetPackLayout _sheetPackLayout;
        private ObservableCollection<ZoneViewModel> _zoneViewModels;
        private ZoneViewModel _selectedZoneViewModel;
        private double _parentBorderWidth;
        private bool _isTemporaryLayout;

        #endregion

        #region Public Properties

        /// <summary>
        /// Setting a new layout only raises change notification; the zones stay as they are until a
        /// rebuilding command or CreateZoneViewModelsFromData runs.
        /// </summary>
        public SheetPackLayout Layout
        {
            get { return _sheetPackLayout; }
            set
            {
                if (object.Equals(_sheetPackLayout, value))
                    return;

                _sheetPackLayout = value;
                OnPropertyChanged(nameof(Layout));
            }
        }

        public ObservableCollection<ZoneViewModel> ZoneViewModels
        {
            get { return _zoneViewModels; }
            set
            {
                if (object.Equals(ZoneViewModels, value))
                    return;

                _zoneViewModels = value;
                OnPropertyChanged(nameof(ZoneViewModels));
            }
        }

        public ZoneViewModel SelectedZoneViewModel
        {
            get { return _selectedZoneViewModel; }
            set
            {
                if (object.Equals(_selectedZoneViewModel, value))
                    return;

                _selectedZoneViewModel = value;
                OnPropertyChanged(nameof(SelectedZoneViewModel));
            }
        }

        /// <summary>
        /// Width of the preview canvas that every zone is sized against; values below 1 stop
        /// CreateZoneViewModelsFromData from building any zone.
        /// </summary>
        public double ParentBorderWidth
        {
            get { return _parentBorderWidth; }
            set
            {
                if (_parentBorderWidth == value)
                    return;

                _parentBorderWidth = value;
                OnPropertyChanged(nameof(ParentBorderWidth));
            }
        }

        public bool IsTemporaryLayout
        {
            get { return _isTemporaryLayout; }
            set
            {
                if (_isTemporaryLayout == value)
                    return;

                _isTemporaryLayout = value;
                OnPropertyChanged(nameof(IsTemporaryLayout));
            }
        }

        // Commands
        public ICommand UpdatePreviewCanvasWidthCommand { get; }
        private ICommand _createZonesFromDataCommand;

        public ICommand CreateZonesFromDataCommand
        {
            get { return _createZonesFromDataCommand; }
            set
            {
                if (object.Equals(_createZonesFromDataCommand, value))
                    return;

                _createZonesFromDataCommand = value;
                OnPropertyChanged(nameof(CreateZonesFromDataCommand));
            }
        }

        private ICommand _updateZonesCommand;

        public ICommand UpdateZonesCommand
        {
            get { return _updateZonesCommand; }
            set
            {
                if (object.Equals(_updateZonesCommand, value))
                    return;

                _updateZonesCommand = value;
                OnPropertyChanged(nameof(UpdateZonesCommand));
            }
        }

        #endregion

        #region Constructors
        
        public SheetPackLayoutViewModel(SheetPackLayout sheetPackLayout)
        {
            // Written to the field directly, without notification; CreateStartedZoneViewModels
            // sets 324.9 through the property before any zone is built, so this value is not used
            // for sizing.
            this._parentBorderWidth = 319.9;
            //InitializeCommands
            this.UpdatePreviewCanvasWidthCommand = new RalveZo.Common.UI.Commands.RelayCommand(UpdatePreviewCanvasWidth);
            this.CreateZonesFromDataCommand = new RalveZo.Common.UI.Commands.RelayCommand(CreateZonesFromData);
            this.UpdateZonesCommand = new RalveZo.Common.UI.Commands.RelayCommand(UpdatesZonesAfterSwitchingLayouts);

            //Setup View Data
            this.Layout = sheetPackLayout;
            // Zones are built here at the starting width, so the view has zones before the canvas
            // sends its measured width; the commands later rebuild or resize them.
            this.ZoneViewModels = CreateStartedZoneViewModels();
            this.SelectedZoneViewModel = ZoneViewModels.FirstOrDefault();
        }

        #endregion

        #region Zone Data Setup / Load

        private ObservableCollection<ZoneViewModel> CreateStartedZoneViewModels()
        {
            ParentBorderWidth = 324.9;
            return CreateZoneViewModelsFromData(Layout);
        }

        public ObservableCollection<ZoneViewModel> CreateZoneViewModelsFromData(SheetPackLayout sheetPackLayout)
        {
            var resultingCollection = new ObservableCollection<ZoneViewModel>();

            // The grid data is built from a clone, so it leaves the caller's layout untouched;
            // only the ZonesAndSettings reset below writes to the passed layout.
            var packGridZoneData = new SheetPackGridData(SheetPackLayout.CloneSheetPackLayout(sheetPackLayout), true);

            // Returns an empty collection rather than zones sized against an unset width; for
            // example a ParentBorderWidth of 0.5 yields no zones.
            if (ParentBorderWidth < 1 || packGridZoneData == null || packGridZoneData.Zones == null)
            {
                return new ObservableCollection<ZoneViewModel>(); // Prevent drawing zones if no width is set
            }

            //If zone settings count doesn't match zone count, recreate zone settings from zone count
            if ((sheetPackLayout.ZonesAndSettings == null) ||
                packGridZoneData.Zones.Count != sheetPackLayout.ZonesAndSettings.Count)
            {
                // Settings are matched to zones by index below, so the counts must agree; on a
                // mismatch all stored settings are replaced with defaults. For example, 4 zones
                // with 3 stored settings discards those 3 and builds 4 defaults, and the change
                // stays on the passed layout.
                sheetPackLayout.ZonesAndSettings =
                    SheetPackLayout.CreateDefaultZoneSettings(packGridZoneData.Zones);
            }
            var counter = 0;
            foreach (var zone in packGridZoneData.Zones)
            {
                // Item2 of the pair at the same position holds this zone's settings; ElementAt
                // stays in range because the counts were made equal above. Spacings pass through
                // ConvertBackToDisplayUnitsBasedOnProjectUnits here and through
                // GetCorrectUnitsBasedOnProjectUnits when saved. A stored viewport type id that no
                // longer matches falls back to the first viewport type.
                var zoneSettings = sheetPackLayout.ZonesAndSettings.ElementAt(counter).Item2;
                //Create Zone View Models
                var zoneVm = new ZoneViewModel(zone, ParentBorderWidth, packGridZoneData.Zones.Count)
                {
                    //Set Zone Settings
                    ViewSortingOptionsSelected = zoneSettings.ViewSortingOptionsSelected,
                    ArrangeOrientation = zoneSettings.ArrangeOrientation,
                    HorizontalSpacing = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, zoneSettings.HorizontalSpacing),
                    VerticalSpacing = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, zoneSettings.VerticalSpacing),
                    AnchorPoint = zoneSettings.AnchorPoint,
                    IndexOrderSelected = zoneSettings.IndexOrderSelected,
                    ViewportTypeSelected = RevitStateViewModel.Instance.ViewportTypes.FirstOrDefault(x => x.UniqueId.Equals(zoneSettings.ViewportTypeId)) as ViewportTypeViewModel
                                           ?? RevitStateViewModel.Instance.ViewportTypes.FirstOrDefault() as ViewportTypeViewModel,
                };
                // Pack item rows are rebuilt from the stored settings after the initializer,
                // replacing the collection the zone view model held.
                zoneVm.ZonePackItemVMCollection.ZonePackItemViewModels = CreateZonePackItemSettings(zoneSettings);
                //Create Item Settings
                resultingCollection.Add(zoneVm);
                counter++;
            }

            return resultingCollection;
        }

        /// <summary>
        /// Builds one row per stored tuple, in stored order. Item1 is the item type, Item2 the view
        /// type, Item3 the schedule or legend UniqueId and Item4 the saved filter set, the same
        /// tuple shape SaveZonePackItems writes.
        /// </summary>
        private ObservableCollection<ZonePackItemViewModelSet> CreateZonePackItemSettings(ZoneSettings zoneSettings)
        {
            var packItemSettings = new ObservableCollection<ZonePackItemViewModelSet>();
            var first = true;
            foreach (var sheetPackItemSet in zoneSettings.ZonePackItemSettings)
            {
                // Only the first row hides its remove button; for example, three stored items give
                // Collapsed, Visible, Visible.
                var removeButtonVisibility = first ? Visibility.Collapsed : Visibility.Visible;

                // Legend ids are looked up among legends and every other item type among schedules
                // in RevitStateViewModel.Instance; an id not found there leaves the selection
                // null.
                var schedOrLegend = sheetPackItemSet.Item1 == ZoneViewItemType.Legend
                    ? RevitStateViewModel.Instance.Legends.FirstOrDefault(x => x.UniqueId.Equals(sheetPackItemSet.Item3))
                    : RevitStateViewModel.Instance.Schedules.FirstOrDefault(x => x.UniqueId.Equals(sheetPackItemSet.Item3));

                // Each row gets a fresh filter set with the saved TrueForAll flag, and the saved
                // filters are then re-added in order.
                var filterSet = new FilterSetViewModel(-2000279, false) {TrueForAll = sheetPackItemSet.Item4.TrueForAll};
                foreach (var filter in sheetPackItemSet.Item4.Filters)
                {
                    filterSet.AddFilter(filter.CategoryId, filter.ParameterName, filter.Evaluator, filter.Input);
                }

                packItemSettings.Add(new ZonePackItemViewModelSet
                {
                    ViewItemTypeSelected = sheetPackItemSet.Item1,
                    ViewTypeSelected = sheetPackItemSet.Item2,
                    ScheduleOrLegendSelected = schedOrLegend,
                    RemoveButtonVisibility = removeButtonVisibility,
                    FilterSet = filterSet,
                });

                first = false;
            }
            return packItemSettings;
        }

        /// <summary>
        /// Resizes the existing zones to the current ParentBorderWidth without rebuilding them, so
        /// their edited settings and the selection are kept.
        /// </summary>
        public void UpdateZoneViewModels()
        {
            foreach (var zone in ZoneViewModels)
            {
                zone.UpdateZone(ParentBorderWidth);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Handles canvas resizes: a double argument becomes the new width and all zones are
        /// resized. Any other argument is ignored, and any exception from resizing is swallowed.
        /// </summary>
        private void UpdatePreviewCanvasWidth(object o)
        {
            try
            {
                if (o is double)
                {
                    var width = (double)o;

                    this.ParentBorderWidth = width;

                    UpdateZoneViewModels();
                }
            }
            catch (Exception)
            {
                //ignore
            }
        }

        private void CreateZonesFromData(object o)
        {
            try
            {
                if (o is double)
                {
                    var width = (double)o;
                    // A width of 1 or less is taken as an unmeasured canvas; a width of exactly 1
                    // is skipped here even though CreateZoneViewModelsFromData would accept it.
                    if (width > 1) // Only build zone view models if width has been initialized, use 1 as a check
                    {
                        ParentBorderWidth = width;
                        // Rebuilding replaces every zone view model, so edits not yet written by
                        // SaveZonesAndSettingsToLayout are dropped. The first zone is then
                        // selected, or null when none were built.
                        ZoneViewModels = CreateZoneViewModelsFromData(Layout); // Creates View Models from Layout Object
                        SelectedZoneViewModel = ZoneViewModels.FirstOrDefault();
                    }
                }
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// Unlike CreateZonesFromData this does not check the width, so a width below 1 leaves
        /// ZoneViewModels empty and SelectedZoneViewModel null until the next rebuild.
        /// </summary>
        private void UpdatesZonesAfterSwitchingLayouts(object o)
        {
            try
            {
                if (o is double)
                {
                    var width = (double) o;
                    ParentBorderWidth = width;
                    ZoneViewModels = CreateZoneViewModelsFromData(Layout); // Creates View Models from Layout Object
                    SelectedZoneViewModel = ZoneViewModels.FirstOrDefault();
                }
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// Writes one (zone, settings) pair per zone view model, in collection order, which is the
        /// positional order CreateZoneViewModelsFromData reads them back in. A zone with no
        /// viewport type stores a null id, which on reload falls back to the first viewport type.
        /// </summary>
        public void SaveZonesAndSettingsToLayout()
        {
            var zonesAndSettings = new List<(Zone, ZoneSettings)>();
            foreach (var zoneVm in ZoneViewModels)
            {
                var zoneSetting = new ZoneSettings
                {
                    ViewSortingOptionsSelected = zoneVm.ViewSortingOptionsSelected,
                    ArrangeOrientation = zoneVm.ArrangeOrientation,
                    HorizontalSpacing = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, zoneVm.HorizontalSpacing),
                    VerticalSpacing = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, zoneVm.VerticalSpacing),
                    AnchorPoint = zoneVm.AnchorPoint,
                    IndexOrderSelected = zoneVm.IndexOrderSelected,
                    ZonePackItemSettings = SaveZonePackItems(zoneVm),
                    ViewportTypeId = zoneVm.ViewportTypeSelected?.UniqueId,
                };
                zonesAndSettings.Add((zoneVm.EditorZone, zoneSetting));
            }
            // The whole list is replaced, so afterwards the stored settings count equals the
            // current zone count.
            this.Layout.ZonesAndSettings = zonesAndSettings;
        }

        private List<(ZoneViewItemType, ViewType, string, GlyphFilterSet)> SaveZonePackItems(ZoneViewModel zoneViewModel)
        {
            var packItemSettings = new List<(ZoneViewItemType, ViewType, string, GlyphFilterSet)>();
            foreach (var setViewModel in zoneViewModel.ZonePackItemVMCollection.ZonePackItemViewModels)
            {
                // Only entries of type FilterViewModel are copied from FilterOrFilterSets; other
                // entries in that collection are not written. A filter with no current parameter
                // stores a null ParameterName.
                var glyphFilterSet = new GlyphFilterSet
                {
                    TrueForAll = setViewModel.FilterSet.TrueForAll,
                    Filters = setViewModel.FilterSet.FilterOrFilterSets.OfType<FilterViewModel>().Select(f => new GlyphFilter
                    {
                        CategoryId = f.Category,
                        Evaluator = f.CurrentFilterEval,
                        ParameterName = f.CurrentParameter?.ParameterName,
                        Input = f.CurrentUserInput
                    }).ToList()
                };
                // With no schedule or legend selected, the id is stored as an empty string rather
                // than null.
                var schedOrLegend = setViewModel.ScheduleOrLegendSelected == null ? "" : setViewModel.ScheduleOrLegendSelected.UniqueId;

                packItemSettings.Add((setViewModel.ViewItemTypeSelected, setViewModel.ViewTypeSelected, schedOrLegend, glyphFilterSet));
            }
            return packItemSettings;
        }

        #endregion

        #region Overrides
        
        /// <summary>
        /// Any place that renders the view model as text shows the layout's name.
        /// </summary>
        public override string ToString()
        {
            return Layout.Name;
        }
        
        public override int GetHashCode()
        {
            return this.ViewModelGuid.GetHashCode();
        }

        /// <summary>
        /// Equality rests on GetHashCode, which hashes ViewModelGuid rather than the layout, so two
        /// view models wrapping the same layout are equal only if their guids hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is SheetPackLayoutViewModel &&
                   ((SheetPackLayoutViewModel) obj).GetHashCode() == this.GetHashCode();
        }

        #endregion
    }
}
