/*
 * Builds a sheet pack layout, a named grid of zones measured against one shared static editor
 * area. It also offers factory methods for starter, column and row layouts, and pairs zones with
 * default settings. Zone sizes derive from SheetPackEditorWidth and SheetPackEditorHeight, so
 * these must be set, for example through UpdateEditorProportion, before any factory or Update
 * method runs, or every zone has zero size. UpdateColumns and UpdateRows rebuild ZonePanels, while
 * the Initiates methods fill the row and column location lists instead.
 */
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Settings.SheetSchema.Helper;
using RalveZo.Glyph.Model.Utilities;
using MathNet.Numerics.LinearAlgebra.Factorization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace RalveZo.Glyph.Model.Settings.SheetSchema
{
    public partial class SheetPackLayout : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Static, so every layout shares one editor size; a change affects zones built afterwards,
        /// not ones already built.
        /// </summary>
        public static int SheetPackEditorWidth { get; set; }
        public static int SheetPackEditorHeight { get; set; }

        /// <summary>
        /// Until a list is assigned, each read calls ZonePanelsOfOlderZones afresh, so repeated
        /// reads need not return the same instance; assigning null brings that fallback back.
        /// </summary>
        public List<(ZonePanel zonePanel, ZoneSettings zoneSettings)> NewZonesAndSettings { get => _newZonesAndSettings ?? ZonePanelsOfOlderZones(); set => _newZonesAndSettings = value; }
        public Orientation Orientation
        {
            get => _orientation;
            set
            {
                // Any assignment, even of the current value, replaces ZonePanels with an empty
                // collection, and no PropertyChanged is raised for Orientation itself.
                UpdateOrientation(value);      
            }
        }

        public int Rows { get; set; }
        public int Columns { get; set; }

        public ObservableCollection<ZonePanel> ZonePanels
        {
            get => _zonePanels;
            set
            {
                // Reference comparison, so assigning any new collection notifies, even an empty
                // one.
                if (_zonePanels != value)
                {
                    _zonePanels = value;
                    OnPropertyChanged(nameof(ZonePanels));
                }
            }
        }

        public void UpdateOrientation(Orientation orientation)
        {
            _orientation = orientation;
            ZonePanels = new ObservableCollection<ZonePanel>();
        }

        /// <summary>
        /// Splits the editor width into value full-height columns with integer arithmetic: width
        /// 1000 and value 3 give boundaries 0, 333, 666, 1000. The last Right is forced to the full
        /// width so truncation leaves no strip. Panels are indexed from 1 and their zones from 0.
        /// </summary>
        public void UpdateColumns(int value)
        {
            Columns = value;
            ZonePanels = new ObservableCollection<ZonePanel>(); 
            DebugLogger.Log("UpdateColumns called");
            // Percentages are rounded per column, so three columns get 33 each and total 99; a
            // zero or negative value leaves ZonePanels empty.
            for (int i = 0; i < value; i++)
            {
                ZonePanels.Add(new ZonePanel()
                {
                    Index = i+1,
                    ZonePanelsInside= new List<ZonePanel>(),
                    Zone = new Zone()
                    {
                        Index = i,
                        Left = i == 0 ? 0 : (SheetPackEditorWidth * i / value),  // Start from 0 for the first item
                        Right = i == value-1 ? (SheetPackEditorWidth) : (SheetPackEditorWidth * (i + 1) / value),
                        Top = 0, // Set Top to 0
                        Bottom = (SheetPackEditorHeight)
                    },
                    HeightPercentageDouble = 100,
                    WidthPercentageDouble = Math.Round((100.0 / (double)value))

                });
            }
        }

        /// <summary>
        /// Row form of UpdateColumns, splitting SheetPackEditorHeight instead: height 250 and 4
        /// rows give tops 0, 62, 125, 187, and the last bottom is forced to 250; each row spans the
        /// full width and gets 25 percent.
        /// </summary>
        private void UpdateRows(int value)
        {
            Rows = value;
            ZonePanels = new ObservableCollection<ZonePanel>();
            DebugLogger.Log("UpdateRows called");
            for (int i = 0; i < value; i++)
            {
                ZonePanels.Add(new ZonePanel()
                {
                    Index = i + 1,
                    ZonePanelsInside = new List<ZonePanel>(),
                    Zone = new Zone()
                    {
                        Index = i,
                        Left = 0,
                        Right = (SheetPackEditorWidth),
                        Top = i == 0 ? 0 : (SheetPackEditorHeight * i / value),
                        Bottom = i == value - 1 ? (SheetPackEditorHeight) : (SheetPackEditorHeight * (i + 1) / value)
                    },
                    HeightPercentageDouble = Math.Round((100.0 / (double)value)), 
                    WidthPercentageDouble = 100

                });
            }
        }
        /// <summary>
        /// The height argument is not used: the editor height is always set to 250, and only the
        /// width comes from the caller.
        /// </summary>
        public void UpdateEditorProportion(int height, int width)
        {
            SheetPackEditorHeight = 250;
            SheetPackEditorWidth = width; 
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Name { get; set; }
        public Guid Guid { get; set; }

        [Obsolete]
        public List<(Zone zone, ZoneSettings zoneSettings)> ZonesAndSettings { get; set; }
        public int TemplateZoneCount { get; set; }
        /// <summary>
        /// Indexed [row, column]; the Initiates methods store a running cell number in each slot.
        /// </summary>
        public int[,] RowColumnCellChildMap { get; set; }
        /// <summary>
        /// InitiatesRowsLayout fills this with each row's height rather than its position; for a
        /// single row the two are the same.
        /// </summary>
        public List<int> RowYLocations { get; set; }
        public List<int> ColumnsXLocations { get; set; }
        public int CollectionBoxesHeight { get; set; }
        public int CollectionBoxesWidth { get; set; }
        public List<GridLine> HorizontalLines { get; set; }
        public List<GridLine> VerticalLines { get; set; }

        public class GridLine
        {
            public int Position { get; set; }
            public bool isHorizontal { get; set; }
        }

        /// <summary>
        /// Builds a one-cell layout: the row data comes from the editor height here, and the column
        /// data from InitiatesStarterLayout, which reads CollectionBoxesWidth and so must run after
        /// it is set.
        /// </summary>
        public static SheetPackLayout CreateStarterLayout()
        {
            var layout = new SheetPackLayout(@"New Layout");
            layout.Rows = 1;
            layout.RowYLocations = new List<int> { SheetPackEditorHeight };
            layout.CollectionBoxesHeight = SheetPackEditorHeight;
            layout.CollectionBoxesWidth = SheetPackEditorWidth;
            layout.InitiatesStarterLayout();
            return layout;
        }

        public void InitiatesColumnsLayout(int numberOfColumns)
        {
        }

        /// <summary>
        /// Splits CollectionBoxesHeight into numberOfRows heights that add up exactly to it, each
        /// the difference of two consecutive integer boundaries: height 250 and 3 rows give
        /// boundaries 83, 166, 250 and heights 83, 83, 84. CollectionBoxesHeight must be set first.
        /// A count of 0 leaves the lists empty and Rows at 0, while a negative count throws when
        /// the array is created.
        /// </summary>
        public void InitiatesRowsLayout(int numberOfRows)
        {
            TemplateZoneCount = numberOfRows;
            RowColumnCellChildMap = new int[TemplateZoneCount, 1];
            RowYLocations = new List<int>(TemplateZoneCount);
            for (int i = 0; i < TemplateZoneCount; i++)
            {
                RowColumnCellChildMap[i, 0] = i;
                RowYLocations.Add(((CollectionBoxesHeight * (i + 1)) / TemplateZoneCount) - ((CollectionBoxesHeight * i) / TemplateZoneCount));
            }
            Rows = TemplateZoneCount;

            return;

        }

        /// <summary>
        /// Sets up a single cell whose one column width is CollectionBoxesWidth; it touches only
        /// the column data and leaves the row data to the caller.
        /// </summary>
        public void InitiatesStarterLayout()
        {
            TemplateZoneCount = 1;
            RowColumnCellChildMap = new int[1, TemplateZoneCount];
            ColumnsXLocations = new List<int>(TemplateZoneCount);
       
            RowColumnCellChildMap[0, 0] = 0;
            ColumnsXLocations.Add(CollectionBoxesWidth);
            Columns = 1;
            return;
        }

        /// <summary>
        /// Shallow copy: the map array, the location lists and the zone-settings list are the same
        /// objects as the source's, so editing one layout's lists changes the other's. The box
        /// sizes come from the current static editor size, not from the source. Properties not
        /// listed here, such as ZonePanels, Guid and the grid lines, are not copied from the
        /// source.
        /// </summary>
        public static SheetPackLayout CloneSheetPackLayout(SheetPackLayout sheetPackLayout)
        {
            var clone = new SheetPackLayout(sheetPackLayout.Name)
            {
                Rows = sheetPackLayout.Rows,
                Columns = sheetPackLayout.Columns,
                RowColumnCellChildMap = sheetPackLayout.RowColumnCellChildMap,
                RowYLocations = sheetPackLayout.RowYLocations,
                ColumnsXLocations = sheetPackLayout.ColumnsXLocations,
                CollectionBoxesHeight = SheetPackEditorHeight,
                CollectionBoxesWidth = SheetPackEditorWidth,
                NewZonesAndSettings = sheetPackLayout.NewZonesAndSettings
            };
            return clone;
        }

        /// <summary>
        /// Returns a list with a single entry, the one-column layout.
        /// </summary>
        public static List<SheetPackLayout> CreatePreMadeSheetPackLayouts()
        {
            DebugLogger.Log("CreatePreMadeSheetPackLayouts called");
            var layouts = new List<SheetPackLayout>
            {   
                CreateColumnSheetPackLayout(1)
            };
        return layouts;
        }

        /// <summary>
        /// Same column split as UpdateColumns, except that panels and zones are both indexed from
        /// 0, each panel is anchored top-left, and no ZonePanelsInside list is made. Right is a
        /// running sum of the truncated share, while Left uses width*i/n: for width 1000 and 6
        /// columns, Rights run 166, 332, … and Lefts 0, 166, 333, …; the last Right is forced to
        /// the full width.
        /// </summary>
        public static SheetPackLayout CreateColumnSheetPackLayout(int numberOfColumns)
        {
            var width = 0;
            ObservableCollection<ZonePanel> zonePanels = new ObservableCollection<ZonePanel>();
            DebugLogger.Log("CreateColumnSheetPackLayout called");
            for (int i = 0; i < numberOfColumns; i++)
            {
                // An exception inside one iteration is logged with its stack trace and the loop
                // moves on to the next column; a panel is missing only if the failure came before
                // its Add.
                try
                {
                    width += SheetPackEditorWidth / numberOfColumns;

                    zonePanels.Add(new ZonePanel()
                    {
                        Index = i,
                        Zone = new Zone()
                        {
                            Index = i,
                            Left = i == 0 ? 0 : (SheetPackEditorWidth * i / numberOfColumns),  // Start from 0 for the first item
                            Right = i == numberOfColumns - 1 ? (SheetPackEditorWidth) : width,
                            Top = 0, // Set Top to 0
                            Bottom = (SheetPackEditorHeight)
                        },
                        HeightPercentageDouble = 100,
                        WidthPercentageDouble = Math.Round((100.0 / (double)numberOfColumns)),
                        AnchorPoint = AnchorPoint.TopLeft

                    });

                    DebugLogger.Log("--CreateColumnSheetPackLayout--");
                    DebugLogger.Log($"NUMBER OF COLUMNS{numberOfColumns}");
                    DebugLogger.Log($"{zonePanels.LastOrDefault().Zone.Left}");
                    DebugLogger.Log($"{zonePanels.LastOrDefault().Zone.Right}");
                    DebugLogger.Log($"{zonePanels.LastOrDefault().Zone.Top}");
                    DebugLogger.Log($"{zonePanels.LastOrDefault().Zone.Bottom}");
                    DebugLogger.Log("--CreateColumnSheetPackLayout--");
                }
                catch (Exception ex)
                {
                    DebugLogger.Log(@"--CreateColumnSheetPackLayout-- " + ex.StackTrace);
                }
            }

            // Initializer assignments run in order: setting Orientation empties ZonePanels through
            // its setter, and the next line replaces that with the built panels, so these two must
            // stay in this order.
            var layout = new SheetPackLayout($@"{numberOfColumns} Column Layout")
            {
                Orientation = Orientation.Vertical,
                ZonePanels = zonePanels,
                Rows = 1,
                Columns = numberOfColumns
            };

            return layout;

        }

        /// <summary>
        /// Sets the column data and box sizes before InitiatesRowsLayout, which reads
        /// CollectionBoxesHeight: height 250 and 2 rows give row heights 125 and 125. ZonePanels is
        /// not built here.
        /// </summary>
        public static SheetPackLayout CreateRowsSheetPackLayout(int numberOfRows)
        {
            var layout = new SheetPackLayout($@"{numberOfRows} Rows Layout");

            layout.Columns = 1;
            layout.ColumnsXLocations = new List<int> { SheetPackEditorWidth };
            layout.CollectionBoxesHeight = SheetPackEditorHeight;
            layout.CollectionBoxesWidth = SheetPackEditorWidth;
            layout.InitiatesRowsLayout(numberOfRows);
            return layout;
        }

        /// <summary>
        /// Pairs each zone with its own new default settings: one filter item that includes all
        /// views with an empty filter set, name-ascending sort, row arrangement, zero spacing and a
        /// top-left anchor. The index order is the zone's Index plus one, as text, so Index 0 gives
        /// "1". An empty list gives an empty result.
        /// </summary>
        public static List<(Zone zone, ZoneSettings zoneSettings)> CreateDefaultZoneSettings(List<Zone> zones)
        {
            var zonesAndSettings = new List<(Zone zone, ZoneSettings zonesSettings)>();
            foreach (var zone in zones)
            {
                var zoneViewFilterItems = new List<(ZoneViewItemType filterType, ViewType viewType, string filterValue, GlyphFilterSet filterSet)>();

                var filterSet = new GlyphFilterSet();
                filterSet.TrueForAll = false;
                filterSet.Filters = new List<GlyphFilter>();

                zoneViewFilterItems.Add((ZoneViewItemType.Views, ViewType.All, "", filterSet)); // Default to include all views.

                var zoneViewItemSettings = new ZoneSettings
                {
                    ViewSortingOptionsSelected = ViewSortingOption.NameAscending, // Default sort by Name Ascending
                    ArrangeOrientation = ZoneArrangeOrientation.Rows,
                    HorizontalSpacing = .0,
                    VerticalSpacing = .0,
                    AnchorPoint = AnchorPoint.TopLeft,
                    IndexOrderSelected = (zone.Index + 1).ToString(),
                    ZonePackItemSettings = zoneViewFilterItems
                };

                zonesAndSettings.Add((zone, zoneViewItemSettings));
            }
            return zonesAndSettings;
        }

        /// <summary>
        /// Same defaults for zone panels, again with the Index offset by one: panels from
        /// UpdateColumns, indexed from 1, get "2", "3", …, while those from
        /// CreateColumnSheetPackLayout, indexed from 0, get "1", "2", ….
        /// </summary>
        public static List<(ZonePanel zonePanel, ZoneSettings zonesSettings)> CreateDefaultZoneSettings(ObservableCollection<ZonePanel> zonePanels)
        {
            var zonesAndSettings = new List<(ZonePanel zonePanel, ZoneSettings zonesSettings)>();
            foreach (var zonePanel in zonePanels)
            {
                var zoneViewFilterItems = new List<(ZoneViewItemType filterType, ViewType viewType, string filterValue, GlyphFilterSet filterSet)>();

                var filterSet = new GlyphFilterSet();
                filterSet.TrueForAll = false;
                filterSet.Filters = new List<GlyphFilter>();

                zoneViewFilterItems.Add((ZoneViewItemType.Views, ViewType.All, "", filterSet)); // Default to include all views.

                var zoneViewItemSettings = new ZoneSettings
                {
                    ViewSortingOptionsSelected = ViewSortingOption.NameAscending, // Default sort by Name Ascending
                    ArrangeOrientation = ZoneArrangeOrientation.Rows,
                    HorizontalSpacing = .0,
                    VerticalSpacing = .0,
                    AnchorPoint = AnchorPoint.TopLeft,
                    IndexOrderSelected = (zonePanel.Index + 1).ToString(),
                    ZonePackItemSettings = zoneViewFilterItems
                };

                zonesAndSettings.Add((zonePanel, zoneViewItemSettings));
            }
            return zonesAndSettings;
        }
    }
}
