/*
 * Places viewports inside one rectangular zone of a sheet, after an optional check that each view
 * matches the zone's pack-item filter settings. Views are laid out in ViewArray lines: each line
 * grows along the primary direction from the zone's anchor corner, and when a view no longer fits,
 * a new line is started one step along the secondary direction. SetZoneDirections runs in the
 * constructor before any placement, since the fit tests and center calculations all read the
 * directions, spacings and anchor-to-center vector it sets. SetViewPosition is the entry point;
 * when it returns false, PlacedViewArrays is unchanged.
 */
using Autodesk.Revit.DB;

using RalveZo.Common.Math;
using RalveZo.Glyph.Core.Filters;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Settings.SheetSchema;
using RalveZo.Revit.Views;

using System;
using System.Collections.Generic;
using System.Linq;

using ViewType = RalveZo.Glyph.Model.Enums.ViewType;

namespace RalveZo.Glyph.Revit.Commands.Sheets.Helpers
{
    /// <summary>
    /// Width, Height and the anchor lookup come from the Rectangle base, which is built from the
    /// zone's center point and size.
    /// </summary>
    public class ZoneTracker : Rectangle
    {
        public ZoneSettings Settings { get; }
        private ElementId SheetId { get; }
        /// <summary>
        /// Flattens the lines in placement order, so views come out line by line as they were
        /// added.
        /// </summary>
        public IEnumerable<ViewTracker> PositionedViews => PlacedViewArrays.SelectMany(pva => pva.PlacedViews);

        /// <summary>
        /// A list of eligible views included because they were not explicitly set to ignore and did not match any ignore filter settings
        /// </summary>
        private IEnumerable<ElementId> EligibleViews { get; }

        /// <summary>
        /// Set only by SetZoneDirections. A line grows along the primary direction, and new lines
        /// step along the secondary one.
        /// </summary>
        private UV PrimaryViewArrayDirection { get; set; }
        private UV SecondaryViewArrayDirection { get; set; }
        private double PrimaryViewSpacingDistance { get; set; }
        private double SecondaryViewSpacingDistance { get; set; }

        /// <summary>
        /// The direction vector from the views anchor point to the location of the views center point (if the Views were rectangle objects)
        /// <para>
        /// The DirectionX value if the x-axis position of the center of the views is greater than the Anchor Points x-axis position.
        /// </para>
        /// <para>
        /// The DirectionY value if the y-axis position of the center of the views is greater than the Anchor Points y-axis position.
        /// </para>
        /// </summary>
        private UV DirectionFromViewAnchorPointToViewCenter { get; set; }

        /// <summary>
        /// An overflow zone skips the pack-item filter in SetViewPosition and takes any view that
        /// fits.
        /// </summary>
        public bool IsOverflow { get; }
        /// <summary>
        /// Each entry is one line of views. SetViewPosition opens a new entry whenever a view
        /// starts a new line, and adds every placed view to the last entry.
        /// </summary>
        public List<ViewArray> PlacedViewArrays { get; set; } = new List<ViewArray>();

        private IEnumerable<Autodesk.Revit.DB.ViewType> revitScheduelViewTypes = new List<Autodesk.Revit.DB.ViewType>() { Autodesk.Revit.DB.ViewType.Schedule };
        private IEnumerable<Autodesk.Revit.DB.ViewType> revitLegendViewTypes = new List<Autodesk.Revit.DB.ViewType>() { Autodesk.Revit.DB.ViewType.Legend };
        /// <summary>
        /// Besides model views, this list also holds Schedule and Legend, so the Views item type
        /// matches those as well.
        /// </summary>
        private IEnumerable<Autodesk.Revit.DB.ViewType> revitViewViewTypes = new List<Autodesk.Revit.DB.ViewType>()
                                                                             {
                                                                                 Autodesk.Revit.DB.ViewType.FloorPlan,
                                                                                 Autodesk.Revit.DB.ViewType.AreaPlan,
                                                                                 Autodesk.Revit.DB.ViewType.Section,
                                                                                 Autodesk.Revit.DB.ViewType.Elevation,
                                                                                 Autodesk.Revit.DB.ViewType.Detail,
                                                                                 Autodesk.Revit.DB.ViewType.ThreeD,
                                                                                 Autodesk.Revit.DB.ViewType.CeilingPlan,
                                                                                 Autodesk.Revit.DB.ViewType.DraftingView,
                                                                                 Autodesk.Revit.DB.ViewType.Schedule,
                                                                                 Autodesk.Revit.DB.ViewType.Legend
                                                                             };

        private IEnumerable<Autodesk.Revit.DB.ViewType> revitPlanViewTypes = new List<Autodesk.Revit.DB.ViewType>() { Autodesk.Revit.DB.ViewType.FloorPlan, Autodesk.Revit.DB.ViewType.AreaPlan };
        private IEnumerable<Autodesk.Revit.DB.ViewType> revitRcpViewTypes = new List<Autodesk.Revit.DB.ViewType>() { Autodesk.Revit.DB.ViewType.CeilingPlan };
        private IEnumerable<Autodesk.Revit.DB.ViewType> revitElevationViewTypes = new List<Autodesk.Revit.DB.ViewType>() { Autodesk.Revit.DB.ViewType.Elevation };
        private IEnumerable<Autodesk.Revit.DB.ViewType> revitSectionViewTypes = new List<Autodesk.Revit.DB.ViewType>() { Autodesk.Revit.DB.ViewType.Section };
        private IEnumerable<Autodesk.Revit.DB.ViewType> revitDetailViewTypes = new List<Autodesk.Revit.DB.ViewType>() { Autodesk.Revit.DB.ViewType.Detail, Autodesk.Revit.DB.ViewType.DraftingView };

        ///<summary>
        ///Revit 3d and Assembly 3d views
        ///</summary>
        private IEnumerable<Autodesk.Revit.DB.ViewType> revitThreeDViewTypes = new List<Autodesk.Revit.DB.ViewType>() { Autodesk.Revit.DB.ViewType.ThreeD };

        /// <summary>
        /// Settings must be assigned before SetZoneDirections runs, because that method reads the
        /// anchor point, orientation and spacings from it.
        /// </summary>
        public ZoneTracker(double width, double height, UV centerPoint, ZoneSettings settings, ElementId sheetId, bool isOverflow = false)
            : base(centerPoint, width, height)
        {
            SheetId = sheetId;
            Settings = settings;
            IsOverflow = isOverflow;
            SetZoneDirections();
        }

        /// <summary>
        /// With checkFilterOnly set, only the filter test runs and the view is neither sized nor
        /// placed. With forcePlacement set, a view that fits nowhere is still placed at the zone's
        /// anchor when its area is at most 1.8 times the zone's area.
        /// </summary>
        public bool SetViewPosition(Document doc, ViewTracker view, ElementId viewportTypeId, bool forcePlacement = false,bool checkFilterOnly = false)
        {
            // First, check if view needs to be filtered out
            if (!IsOverflow && Settings.ZonePackItemSettings != null && Settings.ZonePackItemSettings.Any())
            {
                // An id that does not resolve to a View cannot be matched against the settings, so
                // it is rejected.
                if (doc.GetElement(view.RevitId) is not View revitView)
                    return false;

                bool canFit = false;

                // Settings are tried in order, and the first one that accepts the view ends the
                // loop; the view is rejected only when none accepts it.
                foreach (var setting in Settings.ZonePackItemSettings)
                {
                    var viewItemType = setting.ViewItemType;
                    var viewType = setting.ViewType;
                    var filterSet = setting.FilterSet;
                    // A None/All setting rejects a legend at once, even if a later setting would
                    // have accepted it.
                    if (viewItemType == ZoneViewItemType.None && viewType == ViewType.All && revitView.ViewType == Autodesk.Revit.DB.ViewType.Legend)
                    {
                        return false;
                    }

                    // Legend and Schedule settings match on the Revit view type alone and ignore
                    // their view type and filter set; a view that does not match moves on to the
                    // next setting.
                    if (viewItemType == ZoneViewItemType.Legend)
                    {
                        if (revitView.ViewType != Autodesk.Revit.DB.ViewType.Legend)
                            continue;

                        canFit = true;
                        break;
                    }

                    if (viewItemType == ZoneViewItemType.Schedule)
                    {
                        if (revitView.ViewType != Autodesk.Revit.DB.ViewType.Schedule)
                            continue;

                        canFit = true;
                        break;
                    }

                    // The view is filtered on its own, so a count of exactly one means it passed
                    // this setting's type and parameter filters.
                    var filteredViews = FilterViews([revitView], viewType, filterSet);
                    if (filteredViews != null && filteredViews.Count == 1)
                    {
                        canFit = true;
                        break;
                    }
                }

                if (!canFit)
                    return false;
            }



            // Returns before the viewport size is measured.
            if (checkFilterOnly)
                return true;

            // Size is measured only when not yet calculated, since the fit tests below need the
            // viewport's width and height.
            if (!view.IsViewportSizeCalculated)
                view.SetViewportSize(doc, SheetId, viewportTypeId);

            // Set by the center calculation: true when the view continues the last line, false
            // when it starts a new one.
            var validate = false;
            var centerpoint = CalcViewportOverallCenterpoint(view, out validate);

            // Check if view fits in current zone
            if (centerpoint is null)
            {
                // Example: a 12 by 10 view in a 10 by 8 zone gives 120 / 80 = 1.5, which passes
                // and is logged as 50% larger. A zone of zero area gives an infinite or NaN ratio,
                // which fails the test.
                if (forcePlacement)
                {
                    // Check if view is within 80% larger than zone (otherwise place in overflow)
                    double viewArea = view.Width * view.Height;
                    double zoneArea = this.Width * this.Height;
                    double areaRatio = viewArea / zoneArea;

                    if (areaRatio <= 1.8)
                    {
                        // Force placement at zone's anchor point
                        centerpoint = CalcInitialViewportOverallCenterpointForced(view);
                        // Forced placement opens a new line at the zone's anchor, so the view can
                        // overlap views already in the zone.
                        validate = false;

                        GlyphLogger.Log(new TaskLog
                        {
                            Status = Status.SuccessSeeNotes,
                            ElementAction = ElementAction.PlacedViewWithOverlap,
                            Notes = $"View was force-placed in zone (view area is {((areaRatio - 1.0) * 100):F0}% larger than zone)"
                        });
                    }
                    else
                    {
                        // View is >80% larger than zone, place in overflow instead
                        GlyphLogger.Log(new TaskLog
                        {
                            Status = Status.SuccessSeeNotes,
                            ElementAction = ElementAction.PlacedViewWithOverlap,
                            Notes = $"View area is {((areaRatio - 1.0) * 100):F0}% larger than zone (exceeds 70% threshold), placing in overflow"
                        });
                        // Returning false leaves the zone untouched, so the caller can place the
                        // view elsewhere.
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // A new line is opened for the first view, for each view that steps to a new line, and
            // for forced placements; otherwise the view joins the last line.
            if (!validate)
                PlacedViewArrays.Add(new ViewArray(Settings.ArrangeOrientation, Settings.AnchorPoint));

            view.SetLocation(centerpoint);
            PlacedViewArrays.Last().PlacedViews.Add(view);

            return true;
        }

        /// <summary>
        /// With Columns, the primary direction is vertical, away from the anchor's top or bottom
        /// edge, and the secondary is horizontal, away from its side; any other orientation swaps
        /// the two. The anchor-to-center vector is the sum of both directions. For TopLeft with
        /// Columns, primary down (0,-1) plus secondary right (1,0) gives (1,-1).
        /// </summary>
        private void SetZoneDirections()
        {
            // Define direction vectors for the zone
            UV horizontalFirst = null;
            UV verticalFirst = null;
            UV up = UV.BasisV;
            UV down = UV.BasisV.Negate();
            UV right = UV.BasisU;
            UV left = UV.BasisU.Negate();

            // Define where the Anchor Point of the zone is:
            switch (Settings.AnchorPoint)
            {
                case AnchorPoint.TopLeft:
                    if (Settings.ArrangeOrientation == ZoneArrangeOrientation.Columns)
                    {
                        verticalFirst = down;
                        horizontalFirst = right;

                    }
                    else
                    {
                        horizontalFirst = down;
                        verticalFirst = right;
                    }
                    break;
                case AnchorPoint.TopRight:
                    if (Settings.ArrangeOrientation == ZoneArrangeOrientation.Columns)
                    {
                        verticalFirst = down;
                        horizontalFirst = left;
                    }
                    else
                    {
                        horizontalFirst = down;
                        verticalFirst = left;
                    }
                    break;
                case AnchorPoint.BottomRight:
                    if (Settings.ArrangeOrientation == ZoneArrangeOrientation.Columns)
                    {
                        verticalFirst = up;
                        horizontalFirst = left;
                    }
                    else
                    {
                        horizontalFirst = up;
                        verticalFirst = left;
                    }
                    break;
                case AnchorPoint.BottomLeft:
                    if (Settings.ArrangeOrientation == ZoneArrangeOrientation.Columns)
                    {
                        verticalFirst = up;
                        horizontalFirst = right;
                    }
                    else
                    {
                        horizontalFirst = up;
                        verticalFirst = right;
                    }
                    break;
                case AnchorPoint.Center:
                    horizontalFirst = UV.Zero;
                    verticalFirst = UV.Zero;
                    break;
            }

            // Assign the zone directions
            this.PrimaryViewArrayDirection = verticalFirst;
            this.SecondaryViewArrayDirection = horizontalFirst;

            // Assign the zone spacing distance
            if (PrimaryViewArrayDirection.IsVertical())
            {
                // Spacing follows the axis: a vertical primary direction takes the vertical
                // spacing between views in a line and the horizontal spacing between lines.
                PrimaryViewSpacingDistance = Settings.VerticalSpacing;
                SecondaryViewSpacingDistance = Settings.HorizontalSpacing;
            }
            else
            {
                PrimaryViewSpacingDistance = Settings.HorizontalSpacing;
                SecondaryViewSpacingDistance = Settings.VerticalSpacing;
            }

            // Set the accurate direction from anchor point to center
            DirectionFromViewAnchorPointToViewCenter = new UV(
                this.PrimaryViewArrayDirection.U + this.SecondaryViewArrayDirection.U,
                this.PrimaryViewArrayDirection.V + this.SecondaryViewArrayDirection.V);
        }

        #region viewFiltering
        /// <summary>
        /// Returns the views that pass both the view type test and the filter set. None matches
        /// nothing. All skips the type test, so non-View elements pass it. An empty filter set
        /// returns the type-filtered list unchanged.
        /// </summary>
        private List<Element> FilterViews(List<Element> viewsToFilter, ViewType viewType, GlyphFilterSet filterSet)
        {
            // a view type of None matches no views
            if (viewType == ViewType.None)
                return new();

            List<Element> filtered;

            if (viewType == ViewType.All)
                filtered = viewsToFilter;
            else
                filtered = viewsToFilter.Where(e => e is View).Where(v => ConvertToRevitViewType(viewType).Contains((v as View).ViewType)).ToList();

            if (filterSet.Filters == null || !filterSet.Filters.Any())
                return filtered;

            // return views that are a true match for all filters
            if (filterSet.TrueForAll)
            {
                // TrueForAll narrows the list one filter at a time, so a view must pass every
                // filter; once one filter returns nothing, no view can pass the rest.
                var trueForAllViews = filtered.ToList();

                foreach (var filter in filterSet.Filters)
                {
                    var filteredArray = Filter.FilterElements(trueForAllViews, filter.ParameterName, filter.Input, filter.Evaluator);
                    trueForAllViews = filteredArray;
                }

                return trueForAllViews;
            }

            // Otherwise the result is the union of each filter's matches, without duplicates,
            // ordered by the first filter each view passed.
            var viewsPassingAnyGlyphFilter = new List<Element>();
            // return views with any individual valid match 
            foreach (var filter in filterSet.Filters)
            {
                var viewsPassingCurrentFilter = Filter.FilterElements(filtered, filter.ParameterName, filter.Input, filter.Evaluator);
                viewsPassingAnyGlyphFilter.AddRange(viewsPassingCurrentFilter.Where(v => !viewsPassingAnyGlyphFilter.Contains(v)));
            }

            return viewsPassingAnyGlyphFilter;
        }

        /// <summary>
        /// Assembly views map onto the Detail and ThreeD Revit types, so an assembly setting and
        /// the matching Detail or ThreeD setting pass the same views through the type test. Values
        /// without a case, such as All and None, give an empty list, so the type test drops every
        /// view.
        /// </summary>
        private List<Autodesk.Revit.DB.ViewType> ConvertToRevitViewType(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.Plan:
                    return [Autodesk.Revit.DB.ViewType.FloorPlan];
                case ViewType.StructuralPlan:
                    return [Autodesk.Revit.DB.ViewType.EngineeringPlan];
                case ViewType.AreaPlan:
                    return [Autodesk.Revit.DB.ViewType.AreaPlan];
                case ViewType.Elevation:
                    return [Autodesk.Revit.DB.ViewType.Elevation];
                case ViewType.Section:
                    return [Autodesk.Revit.DB.ViewType.Section];
                case ViewType.ReflectedCeilingPlan:
                    return [Autodesk.Revit.DB.ViewType.CeilingPlan];
                case ViewType.Detail:
                    return [Autodesk.Revit.DB.ViewType.Detail];
                case ViewType.ThreeD:
                    return [Autodesk.Revit.DB.ViewType.ThreeD];
                case ViewType.DraftingViews:
                    return [Autodesk.Revit.DB.ViewType.DraftingView];
                case ViewType.Schedule:
                    return [Autodesk.Revit.DB.ViewType.Schedule];
                case ViewType.AssemblyView:
                    return [Autodesk.Revit.DB.ViewType.Detail];
                case ViewType.Assembly3DView:
                    return [Autodesk.Revit.DB.ViewType.ThreeD];
                default:
                    return [];
            }
        }
        #endregion

        #region checkViewPosition

        /// <summary>
        /// None never matches. An enum value with no case throws a GlyphException instead of
        /// returning false.
        /// </summary>
        private bool DoesViewMatchZonesViewItemTypeSetting(View view, ZoneViewItemType zoneViewItemType)
        {
            switch (zoneViewItemType)
            {
                case ZoneViewItemType.None:
                    return false;
                case ZoneViewItemType.Schedule:
                    return revitScheduelViewTypes.Contains(view.ViewType);
                case ZoneViewItemType.Legend:
                    return revitLegendViewTypes.Contains(view.ViewType);
                case ZoneViewItemType.Views:
                    return revitViewViewTypes.Contains(view.ViewType);
                default:
                    throw new GlyphException($"The '{nameof(DoesViewMatchZonesViewItemTypeSetting)}' method could not determine if view {view.Id} could be placed in this zone. Perhaps a new {nameof(ZoneViewItemType)} enum was added that is not yet accounted for?");
            }
        }

        // Returns null if viewport does not fit
        private UV CalcViewportOverallCenterpoint(ViewTracker viewToPlace, out bool fitsInSameViewLine)
        {
            // Handle initial placement of first view
            if (!PlacedViewArrays.Any())
            {
                // The first view starts the first line at the zone's anchor, and only if it fits
                // the whole zone.
                fitsInSameViewLine = false;
                return CalcInitialViewportOverallCenterpoint(viewToPlace);
            }

            // Handle placement of views after first
            var primaryDirMatch = DoesViewFitInPrimaryDirection(viewToPlace);
            // Continuing the last line is tried first; this primary test allows the 25% overlap
            // tolerance.
            if (primaryDirMatch)
            {
                fitsInSameViewLine = true;
                return CalcNextViewportOverallCenterpoint(viewToPlace);
            }

            // Handle placement of views in second direction in new viewLine after first
            var secondDirMatch = DoesViewFitInSecondaryDirection(viewToPlace, out double viewSpacing);

            // A new line must fit in the space left after all existing lines, and along the full
            // primary length of the zone, since newRow sets the primary offset to zero.
            if (secondDirMatch && DoesViewFitInPrimaryDirection(viewToPlace, true))
            {
                fitsInSameViewLine = false;
                return CalcNextViewportOverallCenterpoint(viewToPlace, false);
            }

            // Return null if no match
            fitsInSameViewLine = false;
            // Null tells SetViewPosition that the view does not fit; it may still be force-placed
            // there.
            return null;
        }
        /// <summary>
        /// The new anchor is the last line's anchor moved along the chosen direction by that line's
        /// length plus the spacing. Example: anchor (0,10), primary down, length 3 and spacing 0.5
        /// give (0,6.5). Stepping to a new line uses the perpendicular length of the last line
        /// only, with the secondary spacing.
        /// </summary>
        private UV CalcNextViewportOverallCenterpoint(ViewTracker viewToPlace, bool primaryDirection = true)
        {
            var lastViewArr = PlacedViewArrays.Last();
            var direction = primaryDirection ? PrimaryViewArrayDirection : SecondaryViewArrayDirection;
            var viewSpacing = primaryDirection ? PrimaryViewSpacingDistance : SecondaryViewSpacingDistance;
            double lastViewArrayLength =
                primaryDirection
                ? lastViewArr.ArrayDirectionLength
                : lastViewArr.PerpendicularDirectionLength;

            var overallAnchorPoint = lastViewArr.AnchorPointPosition
                + (direction * lastViewArrayLength)
                + (direction * viewSpacing);

            // The anchor is a corner of the view, and the center is offset from it by half the
            // view's size on each axis.
            var centerPoint = CalcCenterFromAnchorPoint(overallAnchorPoint, viewToPlace.Width, viewToPlace.Height);
            return centerPoint;
        }
        //Calculates the midpoint (rectangle center) of the Anchor Point Location given the the center of the viewport (its actual X/Y location)
        //This is only used as an initial starting point for placement
        private UV CalcInitialViewportOverallCenterpoint(ViewTracker view)
        {
            // Calc the Anchor Point the View would be located at if placed at (0,0)
            UV anchorPointLocationIfBeginningLocation;
            AnchorPoint viewAnchorPoint = Settings.AnchorPoint;
            anchorPointLocationIfBeginningLocation = Rectangle.GetAnchorPoint(this, viewAnchorPoint);

            // Only place views in zone if it can physically fit
            double viewportWidth = System.Math.Round(view.Width, 2);
            // Sizes are rounded to two decimals before the test, so a view 10.004 wide still fits
            // a zone 10 wide. Unlike the primary test, there is no overlap tolerance here.
            double viewportHeight = System.Math.Round(view.Height, 2);
            if (viewportWidth > this.Width || viewportHeight > this.Height)
            {
                return null;
            }

            var centerPoint = CalcCenterFromAnchorPoint(anchorPointLocationIfBeginningLocation, view.Width, view.Height);

            return centerPoint;
        }

        // Calculates view position even if it doesn't fit - used for force placement
        private UV CalcInitialViewportOverallCenterpointForced(ViewTracker view)
        {
            // Calc the Anchor Point the View would be located at if placed at (0,0)
            AnchorPoint viewAnchorPoint = Settings.AnchorPoint;
            // Uses the same anchor and center as the initial placement but skips the size test, so
            // the view may extend past the zone.
            UV anchorPointLocationIfBeginningLocation = Rectangle.GetAnchorPoint(this, viewAnchorPoint);

            // Calculate center point without size validation
            var centerPoint = CalcCenterFromAnchorPoint(anchorPointLocationIfBeginningLocation, view.Width, view.Height);

            return centerPoint;
        }

        /// <summary>
        /// Calculates the midpoint (rectangle center) of the Anchor Point Location given the the center of the viewport (its actual X/Y location)
        /// </summary>
        private UV CalcCenterFromAnchorPoint(UV anchorPoint, double viewportWidth, double viewportHeight)
        {
            // Example: with anchor (2,10), a 4 by 2 view and direction (1,-1), the center is (2 +
            // 2, 10 - 1) = (4,9).
            var halfViewWidth = viewportWidth / 2;
            var halfViewHeight = viewportHeight / 2;

            // Using that direction vector, calculate a new Anchor Point Location from where the view will go
            UV centerPoint = new UV(
                anchorPoint.U + (halfViewWidth * this.DirectionFromViewAnchorPointToViewCenter.U),
                anchorPoint.V + (halfViewHeight * this.DirectionFromViewAnchorPointToViewCenter.V));
            return centerPoint;
        }

        /// <summary>
        /// Measures along the primary axis only. Without newRow, the last line's length plus the
        /// primary spacing is taken from the zone's extent, so PlacedViewArrays must not be empty.
        /// </summary>
        private bool DoesViewFitInPrimaryDirection(ViewTracker viewToPlace, bool newRow = false)
        {
            double zoneDir;
            double viewportDir;
            double offset = newRow ? 0 : this.PlacedViewArrays.Last().ArrayDirectionLength + PrimaryViewSpacingDistance;
            if (PrimaryViewArrayDirection.IsVertical())
            {
                zoneDir = this.Height - offset;
                viewportDir = viewToPlace.Height;
            }
            else
            {
                zoneDir = this.Width - offset;
                viewportDir = viewToPlace.Width;
            }
            // Pass if it physically fits
            if (viewportDir <= zoneDir)
                return true;

            // Determine if overlap is within tolerance
            double overlapTolerancePercent = 0.25; // default 25%
            double overlap = viewportDir - zoneDir;
            // The view may stick out by up to 25% of its own size on that axis. Example: with 3.5
            // left, a view 4 high overlaps by 0.5, within 1.0, and passes; a view 5 high overlaps
            // by 1.5, over 1.25, and fails.
            if (overlap <= viewportDir * overlapTolerancePercent)
            {
                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.SuccessSeeNotes,
                    ElementAction = ElementAction.PlacedViewWithOverlap,
                    Notes = $"Viewport overlapped schema boundary within tolerance"
                });

                return true;
            }

            // Fail if overlap is too large
            return false;
        }

        /// <summary>
        /// The out offset is always zero. Spacing is counted after every line, including the last,
        /// and no overlap tolerance is allowed.
        /// </summary>
        private bool DoesViewFitInSecondaryDirection(ViewTracker viewToPlace, out double offset)
        {
            offset = 0;

            // Calculate total space taken up by all previously plotted ViewArrays
            var usedSpace = 0.00;
            // Example: a zone 20 wide holding lines of perpendicular length 5 and 6 with spacing 1
            // uses 13 and leaves 7, so a view 7 wide fits and one 7.1 wide does not.
            for (int i = 0; i < this.PlacedViewArrays.Count(); i++)
            {
                usedSpace += this.PlacedViewArrays[i].PerpendicularDirectionLength + this.SecondaryViewSpacingDistance;
            }

            double zoneDir;
            double viewportDir;

            if (SecondaryViewArrayDirection.IsVertical())
            {
                zoneDir = this.Height - usedSpace;
                viewportDir = viewToPlace.Height;
            }
            else
            {
                zoneDir = this.Width - usedSpace;
                viewportDir = viewToPlace.Width;
            }

            // Pass if it physically fits
            bool fit = viewportDir <= zoneDir;

            if (!fit)
                return false;

            return true;
        }


        #endregion
    }
}
