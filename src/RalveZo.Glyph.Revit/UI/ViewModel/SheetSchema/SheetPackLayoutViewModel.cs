/*
 * Builds and saves the editable zone view models for one sheet pack layout, converting layouts
 * stored in an older grid format into the newer panel-and-settings pair form. The constructor
 * picks the path. A layout that already holds NewZonesAndSettings pairs is read directly. Any
 * other layout is cloned into SheetPackGridData and converted into one row of columns, one column
 * of rows, or a single zone, then read back through the same pair-reading method. Each pair's
 * ZonePanel is matched by Index against the layout's ZonePanels, and its ZoneSettings fill a
 * ZoneViewModel and its pack item sets, using viewport types, legends and schedules from
 * RevitStateViewModel.Instance. SaveZonesAndSettingsToLayout runs the other way, rebuilding
 * NewZonesAndSettings from the current view models so the next construction takes the direct path;
 * conversion rewrites the passed layout and can replace Layout outright.
 */
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Settings.SheetSchema.Helper;
using RalveZo.Glyph.Model.Settings.SheetSchema;
using RalveZo.Glyph.Model.Utilities;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.UI.ViewModel.Filters;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.SheetSchema.Zones;
using RalveZo.Glyph.UI.ViewModel.State;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Glyph.Revit.Convert.UI;

namespace RalveZo.Glyph.UI.ViewModel.SheetSchema
{
    public partial class SheetPackLayoutViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds one view model per leaf zone panel; assigning replaces the whole collection and
        /// writes a log line, while the constructor seeds the backing field directly before the
        /// first assignment.
        /// </summary>
        public ObservableCollection<ZoneViewModel> ZoneViewModels
        {
            get => _zoneViewModels;
            set
            {
                _zoneViewModels = value;
                Model.Utilities.DebugLogger.Log($"_zoneViewModels Updated");
            }
        }


        /// <summary>
        /// Layout is assigned before any zones are built because the single-zone conversion
        /// replaces Layout with a fresh one-column layout, and that replacement must survive to the
        /// end of construction.
        /// </summary>
        public SheetPackLayoutViewModel(SheetPackLayout sheetPackLayout)
        {

            _zoneViewModels = new ObservableCollection<ZoneViewModel>();
            Layout = sheetPackLayout;
            // A one-row, two-column layout marked Horizontal is switched to Vertical first,
            // because the old-format conversion only treats a single row as side-by-side columns
            // when Orientation is Vertical; left Horizontal, it would fall through to the
            // single-zone collapse.
            if(Layout.Orientation == Model.Settings.SheetSchema.Helper.Orientation.Horizontal && Layout.Rows == 1 && Layout.Columns == 2)
            {
                Layout.Orientation = Model.Settings.SheetSchema.Helper.Orientation.Vertical;
                Model.Utilities.DebugLogger.Log($"Orientation Updated");
            }



            Model.Utilities.DebugLogger.Log($"///////////");
            Model.Utilities.DebugLogger.Log($"sheetPackLayout.NewZonesAndSettings?.Count() {sheetPackLayout.NewZonesAndSettings?.Count()}");
            Model.Utilities.DebugLogger.Log($"sheetPackLayout.zonepanel Count {sheetPackLayout.ZonePanels.Count}");
            Model.Utilities.DebugLogger.Log($"///////////");

            // A non-empty NewZonesAndSettings means the layout is already in pair form; a null or
            // empty list sends it through conversion from the older ZonesAndSettings data.
            if (sheetPackLayout.NewZonesAndSettings != null && sheetPackLayout.NewZonesAndSettings.Any())
            {
                ZoneViewModels = CreateZoneViewModelsFromExistingSheetPackLayout(Layout);

                Model.Utilities.DebugLogger.Log($"ZonePanel counts inside Layout {Layout.ZonePanels.Count}");
                Model.Utilities.DebugLogger.Log($"ZoneViewModels {ZoneViewModels.Count()}");
                Model.Utilities.DebugLogger.Log($"Layout newzoneSettings {Layout.NewZonesAndSettings.Count()}");
                Model.Utilities.DebugLogger.Log($"CreateZoneViewModelsFromExistingSheetPackLayout called");
                Model.Utilities.DebugLogger.Log($"Orientation {Layout.Orientation}");

            }
            else
            {
                ZoneViewModels = CreateZoneViewModelsAndConvertOldDataModels(Layout);
                Model.Utilities.DebugLogger.Log($"CreateZoneViewModelsAndConvertOldDataModels called");
                Model.Utilities.DebugLogger.Log($"ZonePanel counts inside Layout {Layout.ZonePanels.Count}");


            }

            // Selection starts on the first zone, or null when no zone view model could be built.
            SelectedZoneViewModel = ZoneViewModels.FirstOrDefault();

        }
        /// <summary>
        /// Converts an old-format layout. The grid data is computed from a clone of the layout,
        /// while this method's own assignments below rewrite ZonesAndSettings and
        /// NewZonesAndSettings on the passed layout itself.
        /// </summary>
        public ObservableCollection<ZoneViewModel> CreateZoneViewModelsAndConvertOldDataModels(SheetPackLayout sheetPackLayout)
        {
            var newZoneViewModels = new ObservableCollection<ZoneViewModel>();
            var _gridData = new SheetPackGridData(SheetPackLayout.CloneSheetPackLayout(sheetPackLayout), true);

            // When the grid has no zone list, an empty collection is returned and the passed
            // layout has not been changed yet.
            if (_gridData == null || _gridData.Zones == null) return new ObservableCollection<ZoneViewModel>();


            var count = 0;

            // Resizers are only enumerated for logging; nothing later in the conversion reads
            // them.
            if (_gridData.Resizers != null)
            {
                foreach (SheetPackGridData.Resizer originPoint in _gridData.Resizers)
                {
                    Model.Utilities.DebugLogger.Log($"Resizer index {count}");
                    Model.Utilities.DebugLogger.Log($"Resizer orientation {originPoint.Orientation}");

                    count++;

                }
            }



            var zoneAndZoneSettingsNew = new List<(ZonePanel, ZoneSettings)>();

            // When stored settings are missing or their count differs from the grid's zone count,
            // all of them are replaced with defaults built from the grid zones, so any mismatch
            // discards every stored setting, not just the extra or missing ones.
            if (sheetPackLayout.ZonesAndSettings == null || _gridData.Zones.Count != sheetPackLayout.ZonesAndSettings.Count)
            {
                sheetPackLayout.ZonesAndSettings = SheetPackLayout.CreateDefaultZoneSettings(_gridData.Zones);
                Model.Utilities.DebugLogger.Log($"CreateDefaultZoneSettings called");
            }

            // A single grid zone is handed to the one-column rebuild, which also replaces Layout.
            var zoneCount = _gridData.Zones.Count();

            // SINGLE ZONE LAYOUT HERE
            if (zoneCount == 1) return CreateSingleZoneViewModelFromOldData(sheetPackLayout);


            // One row with Vertical orientation is converted as side-by-side columns: every panel
            // spans the full editor height, and horizontal edges are rescaled from the grid's 0 to
            // 588 span to SheetPackEditorWidth. The first zone's Left and the last zone's Right
            // are pinned to 0 and the full width so the outer edges match the editor exactly. With
            // SheetPackEditorWidth at 600, a zone with Left 294 gets 600 * 294 / 588 = 300.
            if (sheetPackLayout.Rows == 1 && sheetPackLayout.Orientation == Model.Settings.SheetSchema.Helper.Orientation.Vertical)
            {
                var indexCounter = 0;
                foreach (var zone in _gridData.Zones )
                {
                    var newZonePanel = new ZonePanel
                    {
                        Index = zone.Index,
                        ZonePanelsInside = new List<ZonePanel>(),
                        HeightPercentageDouble = 100,
                        WidthPercentageDouble = zone.WidthPercentage,
                        Zone = new Zone
                        {
                            Index = zone.Index,
                            Left = zone.Index == 0 ? 0 : SheetPackLayout.SheetPackEditorWidth * zone.Left / 588,
                            Right = _gridData.Zones.LastOrDefault().Equals(zone)
                                ? SheetPackLayout.SheetPackEditorWidth
                                : SheetPackLayout.SheetPackEditorWidth * zone.Right / 588,
                            Top = 0,
                            Bottom = SheetPackLayout.SheetPackEditorHeight
                        }
                    };

                    // Settings are paired by loop position, not by zone.Index; past the end of the
                    // list ElementAtOrDefault yields a default tuple, whose Item2 is the default
                    // ZoneSettings value.
                    zoneAndZoneSettingsNew.Add((newZonePanel, sheetPackLayout.ZonesAndSettings.ElementAtOrDefault(indexCounter).Item2));

                    indexCounter++;
                }

                // Setting NewZonesAndSettings and clearing ZonesAndSettings marks the layout as
                // converted, so a later construction takes the direct path. The panels built above
                // are matched by Index against the layout's existing ZonePanels, so only their
                // Index and the paired settings reach the view models.
                sheetPackLayout.NewZonesAndSettings = zoneAndZoneSettingsNew;
                sheetPackLayout.ZonesAndSettings = null;

                Model.Utilities.DebugLogger.Log($"LOGIC FOR 1 ROW but multiple columns");
                return CreateZoneViewModelsFromExistingSheetPackLayout(sheetPackLayout);

            }

            // One column with Horizontal orientation is the stacked counterpart: panels span the
            // full editor width, and Top and Bottom are rescaled from the grid's 0 to 420 span to
            // SheetPackEditorHeight, with no edge pinning. With SheetPackEditorHeight at 840, a
            // zone from 210 to 420 becomes 420 to 840.
            if (sheetPackLayout.Columns == 1 && sheetPackLayout.Orientation == Model.Settings.SheetSchema.Helper.Orientation.Horizontal)
            {
                var indexCounter = 0;
                foreach (var zone in _gridData.Zones)
                {
                    var newZonePanel = new ZonePanel
                    {
                        Index = zone.Index,
                        ZonePanelsInside = new List<ZonePanel>(),
                        HeightPercentageDouble = Math.Round(zone.HeightPercentage),
                        WidthPercentageDouble = 100,
                        Zone = new Zone
                        {
                            Index = zone.Index,
                            Left = 0,
                            Right = SheetPackLayout.SheetPackEditorWidth,
                            Top = SheetPackLayout.SheetPackEditorHeight * zone.Top / 420,
                            Bottom = SheetPackLayout.SheetPackEditorHeight * zone.Bottom / 420
                        }
                    };

                    zoneAndZoneSettingsNew.Add((newZonePanel, sheetPackLayout.ZonesAndSettings.ElementAtOrDefault(indexCounter).Item2));

                    indexCounter++;
                }

                sheetPackLayout.NewZonesAndSettings = zoneAndZoneSettingsNew;
                sheetPackLayout.ZonesAndSettings = null;

                Model.Utilities.DebugLogger.Log($"LOGIC FOR 1 column but multiple rows");
                return CreateZoneViewModelsFromExistingSheetPackLayout(sheetPackLayout);

            }

            // Any other shape, such as a grid with several rows and several columns, or one whose
            // Orientation does not match its single row or column, is collapsed to one zone that
            // keeps only the first stored settings entry.
            return CreateSingleZoneViewModelFromOldData(sheetPackLayout);
        }

        /// <summary>
        /// Converts a mixed grid by grouping zones that share a Right edge into one column each. It
        /// returns an empty collection when settings and zones differ in count, and also when the
        /// inferred orientation is Horizontal. Unlike the other conversions, it adds panels to
        /// layout.ZonePanels and appends pairs to the existing NewZonesAndSettings list rather than
        /// replacing it.
        /// </summary>
        public ObservableCollection<ZoneViewModel> CreateZoneViewModelsFromComplexOldLayout(SheetPackLayout layout, SheetPackGridData gridData)
        {
            if (gridData.Zones.Count != layout.ZonesAndSettings.Count) return new ObservableCollection<ZoneViewModel>();

            var noOfRows = 0;
            var noOfCols = 0;
            var zoneViewModels = new ObservableCollection<ZoneViewModel>();
            var layoutWidthPositions = new List<int>();
            var layoutWidthHeights = new List<int>();



            // Zones touching the grid's bottom edge at 420 are counted as rows, and zones touching
            // the left edge at 0 are counted as columns; distinct Right and Bottom values are
            // gathered and then sorted.
            foreach (var zone in gridData.Zones)
            {
                if (zone.Bottom == 420) noOfRows += 1;
                if (zone.Left == 0) noOfCols += 1;

                if (!layoutWidthPositions.Contains(zone.Right))
                    layoutWidthPositions.Add(zone.Right);


                if (!layoutWidthHeights.Contains(zone.Bottom))
                    layoutWidthHeights.Add(zone.Bottom);
            }

            layoutWidthPositions.Sort();
            layoutWidthHeights.Sort();

            // Fewer bottom-touching than left-touching zones gives Horizontal, and ties or more
            // give Vertical. Example: A spans Left 0 to Right 294 at full height, while B and C
            // split the right half at Top 210. A and C touch the bottom, giving 2, and only A
            // touches the left, giving 1, so the layout is Vertical.
            Model.Settings.SheetSchema.Helper.Orientation orientation;
            if (noOfRows < noOfCols) orientation = Model.Settings.SheetSchema.Helper.Orientation.Horizontal;
            else orientation = Model.Settings.SheetSchema.Helper.Orientation.Vertical;


            var layoutRows = layoutWidthPositions.Count;
            var layoutCols = layoutWidthHeights.Count;

            // Keyed by each zone's Right edge, so in that example A lands under 294 and B and C
            // under 588, each key becoming one column of the converted layout.
            var rowLayoutCountDictionary = new Dictionary<int,List<Zone>>();

            if(orientation == Model.Settings.SheetSchema.Helper.Orientation.Vertical)
            {
                foreach (var zone in gridData.Zones)
                {
                    if(!rowLayoutCountDictionary.ContainsKey(zone.Right))
                        rowLayoutCountDictionary.Add(zone.Right, new List<Zone>());
                    
                    rowLayoutCountDictionary[zone.Right].Add(zone);
                }

                foreach (var kvp in rowLayoutCountDictionary)
                {

                    var zoneLists = kvp.Value;
                    // A column holding one zone becomes a full-height top-level panel; Left and
                    // Right snap to the editor edges when the grid value is 0 or 588, and are
                    // rescaled otherwise.
                    if (zoneLists.Count == 1)
                    {
                        var zone = zoneLists.FirstOrDefault();

                        var newZonePanel = new ZonePanel
                        {
                            Index = zone.Index,
                            ZonePanelsInside = new List<ZonePanel>(),
                            HeightPercentageDouble = 100,
                            WidthPercentageDouble = zone.WidthPercentage * 100,
                            Zone = new Zone
                            {
                                Index = zone.Index,
                                Left = zone.Left == 0 ? 0 : SheetPackLayout.SheetPackEditorWidth * zone.Left / 588,
                                Right = zone.Right == 588 ? SheetPackLayout.SheetPackEditorWidth : SheetPackLayout.SheetPackEditorWidth * zone.Right / 588,
                                Top = 0,
                                Bottom = SheetPackLayout.SheetPackEditorHeight
                            }
                        };

                        // Settings are found by the zone's position in gridData.Zones, so they
                        // line up with the stored ZonesAndSettings order rather than with the
                        // grouping order.
                        var zoneSettings = layout.ZonesAndSettings.ElementAtOrDefault(gridData.Zones.IndexOf(zone)).Item2;
                        layout.NewZonesAndSettings.Add((newZonePanel, zoneSettings));
                        // The panel goes straight into layout.ZonePanels, where
                        // FindZonePanelStored will later see it as a top-level leaf.
                        layout.ZonePanels.Add(newZonePanel);

                        var newZoneViewModel = new ZoneViewModel(newZonePanel)
                        {
                            ArrangeOrientation = zoneSettings.ArrangeOrientation,
                            HorizontalSpacing = zoneSettings.HorizontalSpacing,
                            VerticalSpacing = zoneSettings.VerticalSpacing,
                            ViewportTypeSelected =
                                  RevitStateViewModel.Instance.ViewportTypes.FirstOrDefault(x =>
                                      x.UniqueId.Equals(zoneSettings.ViewportTypeId)) == null
                                           ? RevitStateViewModel.Instance.ViewportTypes.FirstOrDefault()
                                           : RevitStateViewModel.Instance.ViewportTypes.FirstOrDefault(x =>
                                               x.UniqueId.Equals(zoneSettings.ViewportTypeId)),
                        };

                        // Generates ZonePackItem Sets
                        newZoneViewModel.ZonePackItemVMCollection.ZonePackItemViewModels = CreateZonePackItemSettings(zoneSettings);

                        zoneViewModels.Add(newZoneViewModel);

                        continue;
                    }

                    // A column holding several zones gets a container panel with Index -1 and no
                    // Zone; its children carry the zones, and only the children get view models,
                    // matching FindZonePanelStored, which looks past containers to their children.
                    var newZonePanelAndHolding = new ZonePanel
                    {
                        
                        Index = -1,
                        ZonePanelsInside = new List<ZonePanel>(),
                        HeightPercentageDouble = 100,
                        WidthPercentageDouble = 100,
                    };

                    foreach (var zone in zoneLists)
                    {

                        // Child edges are rescaled on both axes, with the grid's right limit of
                        // 588 and bottom limit of 420 snapped to the full editor size.
                        var zonePanel = new ZonePanel
                        {

                            Index = zone.Index,
                            ZonePanelsInside = new List<ZonePanel>(),
                            HeightPercentageDouble = Math.Round(zone.HeightPercentage*100),
                            WidthPercentageDouble = Math.Round(zone.WidthPercentage*100),
                            Zone = new Zone
                            {

                                Index = zone.Index,
                                Left = zone.Left == 0 ? 0 : SheetPackLayout.SheetPackEditorWidth * zone.Left / 588,
                                Right = zone.Right == 588 ? SheetPackLayout.SheetPackEditorWidth : SheetPackLayout.SheetPackEditorWidth * zone.Right / 588,
                                Top = SheetPackLayout.SheetPackEditorHeight * zone.Top / 420,
                                Bottom = zone.Bottom == 420 ? SheetPackLayout.SheetPackEditorHeight : SheetPackLayout.SheetPackEditorHeight * zone.Bottom / 420
                            }
                        };

                        // As in the single-zone case, settings follow each zone's position in
                        // gridData.Zones; every child is appended to NewZonesAndSettings, while
                        // only its container goes into layout.ZonePanels.
                        var zoneSettings = layout.ZonesAndSettings.ElementAtOrDefault(gridData.Zones.IndexOf(zone)).Item2;
                        layout.NewZonesAndSettings.Add((zonePanel, zoneSettings));
                        newZonePanelAndHolding.ZonePanelsInside.Add(zonePanel);
                        var newZoneViewModel = new ZoneViewModel(zonePanel)
                        {
                            ArrangeOrientation = zoneSettings.ArrangeOrientation,
                            HorizontalSpacing = zoneSettings.HorizontalSpacing,
                            VerticalSpacing = zoneSettings.VerticalSpacing,
                            ViewportTypeSelected =
                                  RevitStateViewModel.Instance.ViewportTypes.FirstOrDefault(x =>
                                      x.UniqueId.Equals(zoneSettings.ViewportTypeId)) == null
                                           ? RevitStateViewModel.Instance.ViewportTypes.FirstOrDefault()
                                           : RevitStateViewModel.Instance.ViewportTypes.FirstOrDefault(x =>
                                               x.UniqueId.Equals(zoneSettings.ViewportTypeId)),
                        };

                        // Generates ZonePackItem Sets
                        newZoneViewModel.ZonePackItemVMCollection.ZonePackItemViewModels = CreateZonePackItemSettings(zoneSettings);


                        zoneViewModels.Add(newZoneViewModel);

                    }

                    // The container is added once all its children are built, so layout.ZonePanels
                    // gains one entry per multi-zone column.
                    layout.ZonePanels.Add(newZonePanelAndHolding);
                }


                return zoneViewModels;
            }

            return zoneViewModels;
        }

        /// <summary>
        /// Replaces the whole layout with a fresh one-column layout that keeps the old name and the
        /// first stored settings entry. It clears ZonesAndSettings so the layout reads as converted
        /// and assigns it to Layout before reading it back through the pair-based path.
        /// </summary>
        private ObservableCollection<ZoneViewModel> CreateSingleZoneViewModelFromOldData(SheetPackLayout sheetPackLayout)
        {
            var newLayout = SheetPackLayout.CreateColumnSheetPackLayout(1);
            newLayout.Name = sheetPackLayout.Name;
            newLayout.NewZonesAndSettings = new List<(ZonePanel, ZoneSettings)>
            {
                (newLayout.ZonePanels.FirstOrDefault(), sheetPackLayout.ZonesAndSettings.FirstOrDefault().Item2)
            };

            newLayout.ZonesAndSettings = null;

            Model.Utilities.DebugLogger.Log($"LOGIC FOR 1 ZONE (1 COLUMN AND 1 ROW) CALLED");
            Layout = newLayout;
            return CreateZoneViewModelsFromExistingSheetPackLayout(newLayout);
        }


        /// <summary>
        ///     Creates the zone view models from existing sheet pack layout.
        /// </summary>
        /// <param name="sheetPackLayout">The sheet pack layout.</param>
        /// <returns></returns>
        public ObservableCollection<ZoneViewModel> CreateZoneViewModelsFromExistingSheetPackLayout(SheetPackLayout sheetPackLayout)
        {

            // Walks NewZonesAndSettings in order and builds one view model for each pair whose
            // panel Index is found in the layout's ZonePanels; pairs with no match are skipped, so
            // the result can be shorter than the list.
            ObservableCollection<ZoneViewModel> zonePanels = new ObservableCollection<ZoneViewModel>();

            Model.Utilities.DebugLogger.Log($"sheetPackLayout pre {sheetPackLayout.ZonePanels.Count}");
            Model.Utilities.DebugLogger.Log($"sheetPackLayout.ZonesAndSettings CreateZoneViewModelsFromExistingSheetPackLayout {sheetPackLayout.NewZonesAndSettings.Count}");
            Model.Utilities.DebugLogger.Log($"sheetPackLayout.Orientation {sheetPackLayout.Orientation}");
            Model.Utilities.DebugLogger.Log($"rows Count {sheetPackLayout.Rows}");
            Model.Utilities.DebugLogger.Log($"Columns Count {sheetPackLayout.Columns}");

            Model.Utilities.DebugLogger.Log("rows y locations " + String.Join(",", sheetPackLayout.RowYLocations));
            Model.Utilities.DebugLogger.Log("Column x locations " + String.Join(",", sheetPackLayout.ColumnsXLocations));

            sheetPackLayout.NewZonesAndSettings.ForEach(kv =>
            {

                Model.Utilities.DebugLogger.Log($"---1--");
                
                Model.Utilities.DebugLogger.Log($"--2---");

                Model.Utilities.DebugLogger.Log($"--3---");

                var zonePanelStored = kv.Item1;
                var zoneSettings = kv.Item2;


                Model.Utilities.DebugLogger.Log($"Anchor Point {zoneSettings.AnchorPoint}");

                // Only the first pack item's view type is read here, and only for the log line.
                var viewTypeVar = zoneSettings.ZonePackItemSettings.FirstOrDefault().Item2;

                Model.Utilities.DebugLogger.Log($"ViewType " + viewTypeVar.ToString());
                // The stored pair's panel supplies just its Index; the view model wraps the panel
                // found in sheetPackLayout.ZonePanels, so later edits land on the layout's own
                // panels.
                var zonePanelFound = FindZonePanelStored(sheetPackLayout.ZonePanels, zonePanelStored.Index);
                if (zonePanelFound != null)
                {
                    Model.Utilities.DebugLogger.Log($"zonePanelFound {zonePanelFound.AnchorPoint}");
                    Model.Utilities.DebugLogger.Log($"zonePanel.AnchorPoint {zonePanelStored.AnchorPoint}");

                    // The anchor point is copied from settings onto the layout panel;
                    // SaveZonesAndSettingsToLayout later reads it back from the panel, not from
                    // the view model.
                    zonePanelFound.AnchorPoint = zoneSettings.AnchorPoint;

                    Model.Utilities.DebugLogger.Log($"zonePanelFound.AnchorPoint {zonePanelFound.AnchorPoint}");
                    // The stored viewport type is matched by UniqueId; when none matches, the
                    // first available viewport type is used, or null if the list is empty.
                    var singleZonePanel = new ZoneViewModel(zonePanelFound)
                    {
                        ArrangeOrientation = zoneSettings.ArrangeOrientation,
                        HorizontalSpacing = zoneSettings.HorizontalSpacing,
                        VerticalSpacing = zoneSettings.VerticalSpacing,
                        ViewportTypeSelected =
                            RevitStateViewModel.Instance.ViewportTypes.FirstOrDefault(x =>
                                x.UniqueId.Equals(zoneSettings.ViewportTypeId)) == null
                                     ? RevitStateViewModel.Instance.ViewportTypes.FirstOrDefault()
                                     : RevitStateViewModel.Instance.ViewportTypes.FirstOrDefault(x =>
                                         x.UniqueId.Equals(zoneSettings.ViewportTypeId)),
                    };
                    singleZonePanel.ZonePackItemVMCollection.ZonePackItemViewModels = CreateZonePackItemSettings(zoneSettings);

                    zonePanels.Add(singleZonePanel);

                    // Percentages are recomputed from the panel's Zone size rather than taken from
                    // storage. A Zone 300 wide in an editor 600 wide gives Math.Round(300 * 100 /
                    // 600) = 50.
                    zonePanelFound.WidthPercentageDouble = Math.Round((double)zonePanelFound.Zone.Width * 100 / (double)SheetPackLayout.SheetPackEditorWidth);
                    zonePanelFound.HeightPercentageDouble = Math.Round((double)zonePanelFound.Zone.Height * 100 / (double)SheetPackLayout.SheetPackEditorHeight);

                }

            });

            // An unnamed layout is named from the number of view models built, for example "3
            // Zones Layout".
            if (sheetPackLayout.Name == null) sheetPackLayout.Name = $"{zonePanels.Count} Zones Layout";

            return zonePanels;
        }


        /// <summary>
        /// Flattens one level: top-level panels with no children come first, followed by the
        /// children of container panels. Containers themselves are left out, so an Index -1
        /// container is never returned, and panels nested deeper than one level are not searched.
        /// When indexes repeat, a top-level leaf wins over a child.
        /// </summary>
        private ZonePanel FindZonePanelStored(ObservableCollection<ZonePanel> zonePanelsStored, int zoneIndex)
        {

            var zonePanelsStoredForEnumeration = new List<ZonePanel>();
            zonePanelsStoredForEnumeration.AddRange(zonePanelsStored.Where(x => !x.ZonePanelsInside.Any()));
            zonePanelsStoredForEnumeration.AddRange(zonePanelsStored.Where(x => x.ZonePanelsInside.Any()).SelectMany(z => z.ZonePanelsInside));

            return zonePanelsStoredForEnumeration.FirstOrDefault(x => x.Index.Equals(zoneIndex));

        }

        /// <summary>
        ///     Creates the zone view models from new sheet pack layout.
        /// </summary>
        /// <param name="sheetPackLayout">The sheet pack layout.</param>
        /// <returns></returns>
        public ObservableCollection<ZoneViewModel> CreateZoneViewModelsFromNewSheetPackLayout(SheetPackLayout sheetPackLayout)
        {
            // Builds plain view models for every leaf panel, one level deep, with no stored
            // settings applied, and also replaces ZoneViewModels with the result.
            var newCollection = new ObservableCollection<ZoneViewModel>();

            foreach (var zonePanel in sheetPackLayout.ZonePanels)
            {

                // needs to go for nested Zones
                if (zonePanel.ZonePanelsInside.Any())
                {
                    foreach (var zPanel in zonePanel.ZonePanelsInside)
                    {
                        var zonePanelVM = new ZoneViewModel(zPanel);
                        newCollection.Add(zonePanelVM);
                    }
                    continue;
                }

                var firstpanel = zonePanel;
                var vm = new ZoneViewModel(firstpanel);
                newCollection.Add(vm);
            }

            ZoneViewModels = newCollection;
            return newCollection;
        }


        /// <summary>
        /// Turns stored pack item tuples into view model sets. Missing or empty item settings are
        /// replaced on the passed ZoneSettings itself with one entry for all views and an empty
        /// filter set with TrueForAll false, so the settings are changed as well as read.
        /// </summary>
        private ObservableCollection<ZonePackItemViewModelSet> CreateZonePackItemSettings(ZoneSettings zoneSettings)
        {

            var newZonePackItems = new ObservableCollection<ZonePackItemViewModelSet>();

            if (zoneSettings.ZonePackItemSettings == null || !zoneSettings.ZonePackItemSettings.Any())
            {
                var filterSet = new GlyphFilterSet()
                {
                    TrueForAll = false,
                    Filters = new List<GlyphFilter>()

                };

                zoneSettings.ZonePackItemSettings = new List<(ZoneViewItemType, ViewType, string, GlyphFilterSet)>()
                {
                    (ZoneViewItemType.Views, ViewType.All, "",filterSet)

                };
            }

            foreach (var sheetPackItemSet in zoneSettings.ZonePackItemSettings)
            {

                // Item3 holds a UniqueId; Legend entries look it up among legends, and every other
                // item type, Views included, looks among schedules, giving null when nothing
                // matches.
                var schedOrLegendSelected = sheetPackItemSet.Item1 == ZoneViewItemType.Legend
                            ? RevitStateViewModel.Instance.Legends.FirstOrDefault(x =>
                                x.UniqueId.Equals(sheetPackItemSet.Item3))
                            : RevitStateViewModel.Instance.Schedules.FirstOrDefault(x =>
                                x.UniqueId.Equals(sheetPackItemSet.Item3));

                // Filters are copied one by one into a new FilterSetViewModel for the view
                // category; SaveZonePackItems performs the reverse conversion.
                var filterSetViewModel = new FilterSetViewModel(EnumToIntConverter.ViewCategoryEnum, false);
                filterSetViewModel.TrueForAll = sheetPackItemSet.Item4.TrueForAll;
                foreach (var filter in sheetPackItemSet.Item4.Filters)
                {
                    filterSetViewModel.AddFilter(filter.CategoryId, filter.ParameterName, filter.Evaluator, filter.Input);
                }

                newZonePackItems.Add(new ZonePackItemViewModelSet
                {
                    ViewItemTypeSelected = sheetPackItemSet.Item1,
                    ViewTypeSelected = sheetPackItemSet.Item2,
                    ScheduleOrLegendSelected = schedOrLegendSelected,
                    FilterSet = filterSetViewModel,
                });
            }

            return newZonePackItems;
        }


        public void UpdateZoneViewModels()
        {

            foreach (var zone in ZoneViewModels)
            {

            }
        }

        /// <summary>
        /// Acts only when the argument is a double; any exception is posted as an analytics error
        /// event with a short tag prefixed to the message and stack trace, instead of propagating.
        /// </summary>
        private void UpdatePreviewCanvasWidth(object o)
        {
            try
            {
                if (o is double)
                {
                    double width = (double)o;
                    UpdateZoneViewModels();
                }
            }

            catch (Exception e)
            {
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString()
                    , AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>()
                    {new AnalyticsEventParam(EventProperty.details.ToString(),
                        AnalyticsHelper.TrimErrorAndGetLine("13d9:" + e.Message + e.StackTrace))});
            }

        }

        /// <summary>
        /// Selects the first zone only when the argument is a double greater than 1; other values
        /// leave the selection as it was.
        /// </summary>
        private void CreateZonesFromData(object o)
        {
            try
            {
                if (o is double)
                {
                    double width = (double)o;

                    if (width > 1) SelectedZoneViewModel = ZoneViewModels.FirstOrDefault();
                }

            }
            catch (Exception e)
            {

                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString()
                    , AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>()
                    {new AnalyticsEventParam(EventProperty.details.ToString(),
                        AnalyticsHelper.TrimErrorAndGetLine("b183:" + e.Message + e.StackTrace))});
            }
        }


        /// <summary>
        /// Resets the selection to the first zone whenever a double is passed, whatever its value;
        /// errors are reported the same way as in the other handlers.
        /// </summary>
        private void UpdatesZonesAfterSwitchingLayouts(object o)
        {
            try
            {
                if (o is double)
                {
                    double width = (double)o;
                    SelectedZoneViewModel = ZoneViewModels.FirstOrDefault();
                }

            }
            catch (Exception e)
            {

                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString()
                    , AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>()
                    {new AnalyticsEventParam(EventProperty.details.ToString(),
                        AnalyticsHelper.TrimErrorAndGetLine("7204:" + e.Message + e.StackTrace))});
            }
        }



        /// <summary>
        ///     Saves the zones and settings to layout.
        /// </summary>
        public void SaveZonesAndSettingsToLayout()
        {
            // Rebuilds the pair list from the current view models and replaces NewZonesAndSettings
            // entirely; the new order follows ZoneViewModels.
            var zoneAndZoneSettingsNew = new List<(ZonePanel, ZoneSettings)>();

            foreach (var zoneViewModel in ZoneViewModels)
            {
                    // The panel is looked up by IndexZonePanel among top-level panels first, then
                    // among container children; unlike FindZonePanelStored, the first search
                    // includes containers. A view model with no matching panel is logged and left
                    // out of the saved list.
                    var zone = Layout.ZonePanels.FirstOrDefault(x => x.Index.Equals(zoneViewModel.IndexZonePanel)) == null
                        ? Layout.ZonePanels.SelectMany(x => x.ZonePanelsInside)
                            .FirstOrDefault(z => z.Index.Equals(zoneViewModel.IndexZonePanel))
                        : Layout.ZonePanels.FirstOrDefault(x => x.Index.Equals(zoneViewModel.IndexZonePanel));

                    if (zone == null) Model.Utilities.DebugLogger.Log($"zonePanel is null");
                    else
                    {
                        Model.Utilities.DebugLogger.Log(
                            $"anchorPOintZoneViewModel {zoneViewModel.IndexZonePanel}---- {zone.AnchorPoint} ");

                        // AnchorPoint comes from the panel because the reading path copies it onto
                        // the panel, and the viewport type id is null when no viewport type is
                        // selected.
                        var zoneSettings = new ZoneSettings
                        {
                            ViewSortingOptionsSelected = zoneViewModel.ViewSortingOptionsSelected,
                            ArrangeOrientation = zoneViewModel.ArrangeOrientation,
                            HorizontalSpacing = zoneViewModel.HorizontalSpacing,
                            VerticalSpacing = zoneViewModel.VerticalSpacing,
                            AnchorPoint = zone.AnchorPoint,
                            ZonePackItemSettings = SaveZonePackItems(zoneViewModel),
                            ViewportTypeId = zoneViewModel.ViewportTypeSelected?.UniqueId
                        };



                        zoneAndZoneSettingsNew.Add(new(zone, zoneSettings));
                    }
            }

            Layout.NewZonesAndSettings = zoneAndZoneSettingsNew;
        }

        /// <summary>
        /// Serializes each item set back into the tuple form read by CreateZonePackItemSettings.
        /// Only FilterViewModel entries of FilterOrFilterSets are kept, so entries of any other
        /// type are not saved, and the saved set is tagged with the view category.
        /// </summary>
        private List<(ZoneViewItemType, ViewType, string, GlyphFilterSet)> SaveZonePackItems(ZoneViewModel zoneViewModel)
        {
            var itemSet = new List<(ZoneViewItemType, ViewType, string, GlyphFilterSet)>();

            foreach (var sheetPackItemSet in zoneViewModel.ZonePackItemVMCollection.ZonePackItemViewModels)
            {

                // Filter set to be saved
                var filterSetToBeSaved = sheetPackItemSet.FilterSet.FilterOrFilterSets
                    .OfType<FilterViewModel>()
                    .Select(filter => new GlyphFilter()
                    {
                        CategoryId = filter.Category,
                        Evaluator = filter.CurrentFilterEval,
                        ParameterName = filter.CurrentParameter?.ParameterName,
                        Input = filter.CurrentUserInput
                    })
                    .ToList();

                var glyphFilterSetToBeSaved = new GlyphFilterSet()
                {
                    TrueForAll = sheetPackItemSet.FilterSet.TrueForAll,
                    Filters = filterSetToBeSaved,
                    Category = EnumToIntConverter.ViewCategoryEnum

                };



                // No schedule or legend selected is stored as an empty id string.
                var scheduleOrLegendSelected = sheetPackItemSet.ScheduleOrLegendSelected == null ? "" : sheetPackItemSet.ScheduleOrLegendSelected.UniqueId;

                itemSet.Add(new(sheetPackItemSet.ViewItemTypeSelected,
                    sheetPackItemSet.ViewTypeSelected,
                    scheduleOrLegendSelected, glyphFilterSetToBeSaved));
            }

            return itemSet;
        }

        /// <summary>
        ///     Converts to string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns Layout.Name; the reading path gives an unnamed layout a default name during
            // construction.
            return Layout.Name;
        }

        /// <summary>
        ///     Gets the hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hash and equality rest only on ViewModelGuid, so two view models over the same
            // layout are distinct unless they share that GUID.
            return ViewModelGuid.GetHashCode();
        }

        /// <summary>
        ///     Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equality compares GUID hash codes, so null and objects of any other type compare
            // unequal.
            var p = obj as SheetPackLayoutViewModel;
            if (p != null)
                return p.GetHashCode() == GetHashCode();
            return false;
        }

        
    }
}
