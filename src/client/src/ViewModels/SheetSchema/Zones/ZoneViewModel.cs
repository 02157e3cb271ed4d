/*
 * Holds one sheet zone twice: as edited (EditorZone) and as a scaled copy for on-screen preview
 * (PreviewZone). It also keeps layout options such as sorting, orientation, spacing, anchor and
 * viewport type, plus a list of pack items. The constructor builds the one-based index choices,
 * stores the zone, creates an empty pack-item collection, and only then derives the preview. The
 * preview's edges and size are mirrored into the Left, Top, Right, Bottom and display size
 * properties, and UpdateZone repeats that derivation for a new container width. Pack items live in
 * ZonePackItemViewModelCollection, whose commands add and remove ZonePackItemViewModelSet entries
 * and log any exception they hit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using RalveZo.Common.Extensions;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.Logger;
using RalveZo.Glyph.Core.Settings.SheetSchema;
using RalveZo.Glyph.UI.Filters;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModels.SheetSchema.Zones {
    public class ZoneViewModel : BaseViewModel {
        #region Fields
        /// <summary>
        /// The zone in editor coordinates. The preview and every display edge are derived from it,
        /// so it has to be set before SetWPFDisplayProperties or UpdateZone reads it.
        /// </summary>
        private Zone _editorZone;
        /// <summary>
        /// Scaled copy of EditorZone, rebuilt as a new object on each derivation rather than edited
        /// in place.
        /// </summary>
        private Zone _previewZone;
        private ZonePackItemViewModelCollection _zonePackItemVMCollection;
        private ViewSortingOption _viewSortingOptionsSelected;
        private ZoneArrangeOrientation _arrangeOrientation;
        private double _horizontalSpacing;
        private double _verticalSpacing;
        private AnchorPoint _anchorPoint;
        /// <summary>
        /// Non-null from the start. The constructor replaces it with the strings "1" up to
        /// numberOfZones.
        /// </summary>
        private ObservableCollection<string> _numberOfZonesIndexes = new ObservableCollection<string>();
        private string _indexOrderSelected;
        private ViewportTypeViewModel _viewportTypeSelected;
        /// <summary>
        /// Integer edges mirrored from PreviewZone after each derivation. Assigning EditorZone
        /// alone does not refresh them; UpdateZone has to be called.
        /// </summary>
        private int left;
        private int top;
        private int right;
        private int bottom;
        private int displayWidth;
        private int displayHeight;
        protected double margin = 0.03;
        private int displayMargin;
        #endregion

        #region View Properties

        public Zone EditorZone {
            get { return _editorZone; }
            set {
                // Equality goes through Zone's default comparer, so an assignment that comparer
                // judges equal raises no change notification.
                if (EqualityComparer<Zone>.Default.Equals(_editorZone, value)) return;
                _editorZone = value;
                OnPropertyChanged();
            }
        }

        public Zone PreviewZone {
            get { return _previewZone; }
            set {
                if (EqualityComparer<Zone>.Default.Equals(_previewZone, value)) return;
                _previewZone = value;
                OnPropertyChanged();
            }
        }

        public ZonePackItemViewModelCollection ZonePackItemVMCollection {
            get { return _zonePackItemVMCollection; }
            set {
                if (Equals(_zonePackItemVMCollection, value)) return;
                _zonePackItemVMCollection = value;
                OnPropertyChanged();
            }
        }

        public ViewSortingOption ViewSortingOptionsSelected {
            get { return _viewSortingOptionsSelected; }
            set {
                if (_viewSortingOptionsSelected == value) return;
                _viewSortingOptionsSelected = value;
                OnPropertyChanged();
            }
        }

        public ZoneArrangeOrientation ArrangeOrientation {
            get { return _arrangeOrientation; }
            set {
                if (_arrangeOrientation == value) return;
                _arrangeOrientation = value;
                OnPropertyChanged();
            }
        }

        public double HorizontalSpacing {
            get { return _horizontalSpacing; }
            set {
                if (_horizontalSpacing == value) return;
                _horizontalSpacing = value;
                OnPropertyChanged();
            }
        }

        public double VerticalSpacing {
            get { return _verticalSpacing; }
            set {
                if (_verticalSpacing == value) return;
                _verticalSpacing = value;
                OnPropertyChanged();
            }
        }
        
        public AnchorPoint AnchorPoint {
            get { return _anchorPoint; }
            set {
                if (_anchorPoint == value) return;
                _anchorPoint = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<string> NumberOfZonesIndexes {
            get { return _numberOfZonesIndexes; }
            set {
                if (Equals(NumberOfZonesIndexes, value)) return;
                _numberOfZonesIndexes = value;
                OnPropertyChanged();
            }
        }

        public string IndexOrderSelected {
            get { return _indexOrderSelected; }
            set {
                // Ordinal comparison, so values that differ only by case count as different and
                // raise a notification.
                if (string.Equals(_indexOrderSelected, value, StringComparison.Ordinal)) return;
                _indexOrderSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The command parameter is expected to be an AnchorPoint; UpdateAnchorPoint ignores any
        /// other object.
        /// </summary>
        public ICommand UpdateAnchorPointCommand { get; }

        public ViewportTypeViewModel ViewportTypeSelected {
            get { return _viewportTypeSelected; }
            set {
                if (Equals(_viewportTypeSelected, value)) return;
                _viewportTypeSelected = value;
                OnPropertyChanged();
            }
        }

        public int Left {
            get { return left; }
            set {
                if (left == value) return;
                left = value;
                OnPropertyChanged();
            }
        }

        public int Top {
            get { return top; }
            set {
                if (top == value) return;
                top = value;
                OnPropertyChanged();
            }
        }

        public int Right {
            get { return right; }
            set {
                if (right == value) return;
                right = value;
                OnPropertyChanged();
            }
        }

        public int Bottom {
            get { return bottom; }
            set {
                if (bottom == value) return;
                bottom = value;
                OnPropertyChanged();
            }
        }

        public int DisplayWidth {
            get { return displayWidth; }
            set {
                if (displayWidth == value) return;
                displayWidth = value;
                OnPropertyChanged();
            }
        }

        public int DisplayHeight {
            get { return displayHeight; }
            set {
                if (displayHeight == value) return;
                displayHeight = value;
                OnPropertyChanged();
            }
        }

        public int DisplayMargin {
            get {
                return displayMargin;
            }
            set {
                if (displayMargin == value) return;
                displayMargin = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// editorZone is dereferenced without a check, so it must not be null. numberOfZones sets
        /// how many index strings are offered; zero gives an empty list, and a negative count makes
        /// Enumerable.Range throw ArgumentOutOfRangeException.
        /// </summary>
        public ZoneViewModel(Zone editorZone, double parentBorderWidth, int numberOfZones) {
            UpdateAnchorPointCommand = new RelayCommand(UpdateAnchorPoint);

            //create the collection of zone indexes
            NumberOfZonesIndexes = Enumerable.Range(1, numberOfZones).Select(x => x.ToString()).ToObservableCollection();
            // The zone's Index is zero-based while the offered strings start at 1. For example,
            // Index 2 selects "3". An index whose one-based form is not in the list leaves
            // IndexOrderSelected null.
            IndexOrderSelected = NumberOfZonesIndexes.FirstOrDefault(x => x.Equals((editorZone.Index + 1).ToString()));

            // Must precede SetWPFDisplayProperties, which reads the EditorZone property rather
            // than the constructor parameter.
            EditorZone = editorZone;

            //Zone pack items
            ZonePackItemVMCollection = new ZonePackItemViewModelCollection();

            //Set WPF
            SetWPFDisplayProperties(parentBorderWidth);
        }

        #region Helper Functions

        private void SetWPFDisplayProperties(double parentBorderWidth) {
            // Horizontal edges scale by parentBorderWidth/588 and vertical edges by 200/420, and
            // Convert.ToInt32 rounds to the nearest integer. Example: with parentBorderWidth 294,
            // Left 100 becomes 294*100/588 = 50, and Top 210 becomes 200*210/420 = 100.
            PreviewZone = new Zone {
                Index = EditorZone.Index,
                Left = Convert.ToInt32(parentBorderWidth*EditorZone.Left/588d),
                Right = Convert.ToInt32(parentBorderWidth*EditorZone.Right/588d),
                Top = Convert.ToInt32(200*EditorZone.Top/420),
                Bottom = Convert.ToInt32(200*EditorZone.Bottom/420)
            };

            // Copies the preview's edges and its Width and Height into the bound integer
            // properties. Each setter notifies only when its value actually changed.
            Left = PreviewZone.Left;
            Top = PreviewZone.Top;
            Right = PreviewZone.Right;
            Bottom = PreviewZone.Bottom;
            DisplayWidth = PreviewZone.Width;
            DisplayHeight = PreviewZone.Height;
        }

        /// <summary>
        /// Replaces the whole collection instead of clearing it, which raises a change for
        /// ZonePackItemVMCollection. The new collection is seeded with one default set: views of
        /// plan type. Its remove button is collapsed, whereas sets added through AddZonePackItem
        /// are visible.
        /// </summary>
        private void CreateZonePackItemViewModelSets() {
            //empty the collections first
            ZonePackItemVMCollection = new ZonePackItemViewModelCollection();

            //then load new set
            ZonePackItemVMCollection.ZonePackItemViewModels.Add(new ZonePackItemViewModelSet {
                ViewItemTypeSelected = ZoneViewItemType.Views,
                ViewTypeSelected = ViewType.Plan,
                FilterSet = new FilterSetViewModel(-2000279, false),
                //hide if it is the first one added
                RemoveButtonVisibility = System.Windows.Visibility.Collapsed,
            });
        }

        /// <summary>
        /// Recomputes PreviewZone and the mirrored display properties from the current EditorZone
        /// for a new container width. It uses the same scaling as SetWPFDisplayProperties, and
        /// leaves the pack items and layout options untouched.
        /// </summary>
        public void UpdateZone(double parentBorderWidth) {
            PreviewZone = new Zone {
                Index = EditorZone.Index,
                Left = Convert.ToInt32(parentBorderWidth*EditorZone.Left/588d),
                Right = Convert.ToInt32(parentBorderWidth*EditorZone.Right/588d),
                Top = Convert.ToInt32(200*EditorZone.Top/420),
                Bottom = Convert.ToInt32(200*EditorZone.Bottom/420)
            };

            Left = PreviewZone.Left;
            Top = PreviewZone.Top;
            Right = PreviewZone.Right;
            Bottom = PreviewZone.Bottom;
            DisplayWidth = PreviewZone.Width;
            DisplayHeight = PreviewZone.Height;
        }

        /// <summary>
        /// Sets AnchorPoint only when the parameter is an AnchorPoint. A null or any other object
        /// leaves it unchanged.
        /// </summary>
        private void UpdateAnchorPoint(object o) {
            try {
                if (o is AnchorPoint) {
                    var point = (AnchorPoint) o;
                    AnchorPoint = point;
                }
            }
            catch (Exception) {
            }
        }

        #endregion
    }

    /// <summary>
    /// Owns the editable list of pack-item sets together with the commands that grow and shrink it.
    /// Each ZoneViewModel gets its own instance, so commands act only on that zone's list.
    /// </summary>
    public class ZonePackItemViewModelCollection {
        #region ViewProperties

        public ObservableCollection<ZonePackItemViewModelSet> ZonePackItemViewModels { get; set; } =
            new ObservableCollection<ZonePackItemViewModelSet>();
        public ICommand AddZonePackItemCommand { get; }
        public ICommand DeleteZonePackItemCommand { get; }

        #endregion

        //constructor
        public ZonePackItemViewModelCollection() {
            AddZonePackItemCommand = new RelayCommand(AddZonePackItem);
            DeleteZonePackItemCommand = new RelayCommand(DeleteZonePackItem);
        }

        /// <summary>
        /// Appends a default set (views, plan type) with a visible remove button. Any exception is
        /// logged as a failed add rather than rethrown.
        /// </summary>
        private void AddZonePackItem(object o) {
            try {
                ZonePackItemViewModels.Add(
                    new ZonePackItemViewModelSet {
                        ViewItemTypeSelected = ZoneViewItemType.Views,
                        ViewTypeSelected = ViewType.Plan,
                        FilterSet = new FilterSetViewModel(-2000279, false),
                        RemoveButtonVisibility = System.Windows.Visibility.Visible
                    });
            }
            catch (Exception ex) {
                GlyphLogger.Log(new AppLog {
                    Status = Status.Failed,
                    AppAction = AppAction.SheetPackZoneSettingItemAdded,
                    Notes = ex.ToString()
                });
            }
        }

        /// <summary>
        /// The parameter must be the set to remove; anything that is not a ZonePackItemViewModelSet
        /// returns early. Removing a set that is not in the list does nothing, and exceptions are
        /// logged as a failed delete.
        /// </summary>
        private void DeleteZonePackItem(object o) {
            try {
                var packItem = o as ZonePackItemViewModelSet;
                if (packItem == null) return;
                ZonePackItemViewModels.Remove(packItem);
            }
            catch (Exception ex) {
                GlyphLogger.Log(new AppLog {
                    Status = Status.Failed,
                    AppAction = AppAction.SheetPackZoneSettingItemDeleted,
                    Notes = ex.ToString()
                });
            }
        }
    }

    /// <summary>
    /// One row of zone content: the item kind, the view type, an optional schedule or legend
    /// element, a filter set, and whether its remove button shows. Its properties are plain
    /// auto-properties and raise no change notifications.
    /// </summary>
    public class ZonePackItemViewModelSet {
        #region View Properties

        /// <summary>
        /// Expression-bodied, so each read builds a new list of all enum values.
        /// </summary>
        public IList<ZoneViewItemType> ZonePackItemList =>
            Enum.GetValues(typeof(ZoneViewItemType)).Cast<ZoneViewItemType>().ToList();

        public IList<ViewType> ViewTypeList =>
            Enum.GetValues(typeof(ViewType)).Cast<ViewType>().ToList();

        public ZoneViewItemType ViewItemTypeSelected { get; set; }
        public ViewType ViewTypeSelected { get; set; }
        public ElementViewModel ScheduleOrLegendSelected { get; set; }
        public FilterSetViewModel FilterSet { get; set; }
        /// <summary>
        /// Collapsed unless the creator sets it. AddZonePackItem sets Visible, while the seeded
        /// first set keeps it collapsed.
        /// </summary>
        public System.Windows.Visibility RemoveButtonVisibility { get; set; } = System.Windows.Visibility.Collapsed;

        #endregion
    }
}
