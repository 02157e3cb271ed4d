using Autodesk.Revit.DB;

using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.LanguageConverter;
using RalveZo.Glyph.Model.Settings.SheetSchema;

using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Glyph.Revit.Commands.Sheets.Helpers
{
    /// <summary>
    /// One sheet's layout. Regular zones are sized from fractions of the title block drawing area,
    /// and one overflow zone is always appended last.
    /// </summary>
    public class SheetTracker
    {
        public ElementId RevitId { get; }
        private TitleBlockDrawingArea DrawingArea { get; }
        private XYZ BottomLeftCorner { get; }
        public IEnumerable<ViewTracker> PositionedViews
        {
            get
            {
                return Zones.SelectMany(z => z.PositionedViews);
            }
        }

        /// <summary>
        /// The overflow zone is centered half a dimension right of and below the title block's
        /// bottom-left corner. With 1000 it spans X to X+1000 and Y-1000 to Y, entirely below the
        /// sheet.
        /// </summary>
        public static double overflowZoneDimension = 1000; // in internal units
        private Model.Settings.SheetSchema.ZoneSettings overflowZoneSettings = new Model.Settings.SheetSchema.ZoneSettings()
        {
            AnchorPoint = AnchorPoint.TopLeft,
            ArrangeOrientation = ZoneArrangeOrientation.Columns,
            VerticalSpacing = 1,
            HorizontalSpacing = 0
        };
        public List<ZoneTracker> Zones { get; set; } = new List<ZoneTracker>();

        public SheetTracker(ElementId revitSheetId, List<(ZonePanel, ZoneSettings)> zonesAndSettings, TitleBlockDrawingArea titleBlockDrawingArea, XYZ bottomLeftCornerOfTitleBlock)
        {
            RevitId = revitSheetId;
            BottomLeftCorner = bottomLeftCornerOfTitleBlock;
            DrawingArea = titleBlockDrawingArea;

            //This step assigns the correct location and sizing of the zone tracker
            //based on the user's specs on the zones and their settings
            Zones = GenerateZones(zonesAndSettings);
        }

        /// <summary>
        /// Tries, in order: the first regular zone that fits, then (only with forcePlacement) the
        /// first empty zone that passed the forced check, then (only with overflow) the overflow
        /// zone. ViewportTypeId is written to the view even when nothing was placed.
        /// </summary>
        public bool SetViewPosition(Document doc, ViewTracker view, bool overflow, bool forcePlacement = false)
        {
            bool viewTrackerIsPlaced = false;
            IEnumerable<ZoneTracker> regularZones = Zones.Where(z => !z.IsOverflow);
            ElementId viewPortTypeId = null;

            ZoneTracker forcedPlacementZone = null;
            ElementId forcedPlacementViewPortTypeId = null;

            foreach (ZoneTracker zone in regularZones)
            {
                viewPortTypeId = null;
                // Stays null when the zone names no viewport type or the element no longer exists.
                if (zone.Settings.ViewportTypeId != null)
                    viewPortTypeId = doc.GetElement(zone.Settings.ViewportTypeId)?.Id;

                //Schedule set up
                //Check to allow schedules to be placed ONLY in zones with the right settings
                if(doc.GetElement(view.RevitId) is View v && v.ViewType == Autodesk.Revit.DB.ViewType.Schedule)
                {
                    // Gathered from all regular zones, not just the current one. This lets a
                    // catch-all zone know that a schedule is claimed elsewhere.
                    List<(ZoneViewItemType, Model.Enums.ViewType, string, Model.Models.GlyphFilterSet)> scheduleSettings = regularZones
                        .SelectMany(x => x.Settings.ZonePackItemSettings)
                        .Where(x => x.Item1 == ZoneViewItemType.Schedule).ToList();
                    if (scheduleSettings.Any())
                    {
                        List<string> viewNamesForClasses = scheduleSettings.Select(x => x.Item3).ToList();

                        //If schedule classes are defined, and the schedule does not belong, skip this zone
                        if (zone.Settings.ZonePackItemSettings.Any(x => x.Item1 == ZoneViewItemType.Any && x.Item2 == Model.Enums.ViewType.All) && viewNamesForClasses.Contains(v.UniqueId))
                            continue;
                    }
                }

                viewTrackerIsPlaced = zone.SetViewPosition(doc, view, viewPortTypeId, false, false);

                //We place in the first available spot
                if (viewTrackerIsPlaced)
                    break;
                //If we did not place in this zone, but this zone was available, it's time to check for forced placement.
                //Forced placements means that, even if a view is larger than a zone's size, we will still place it there
                //This only applies to zones that don't have users views placed already, no matter how overlapping that view
                //may be with exsiting views
                else if (!zone.PositionedViews.Any() && forcedPlacementZone == null)
                {
                    bool zoneCouldContainNewView = zone.SetViewPosition(doc, view, viewPortTypeId, false, true);
                    if (zoneCouldContainNewView)
                    {
                        forcedPlacementZone = zone;
                        forcedPlacementViewPortTypeId = viewPortTypeId;
                    }
                }
            }
            
            //We haven't found a zone yet so as a last ditch effort, we'll check for a zone where we can force
            //the placement of the view onto - but this only applies if the zone does not contain any positioned elements yet
            if(!viewTrackerIsPlaced && forcePlacement && forcedPlacementZone != null)
            {
                viewTrackerIsPlaced = forcedPlacementZone.SetViewPosition(doc, view, forcedPlacementViewPortTypeId, true, false);
                if (viewTrackerIsPlaced)
                    viewPortTypeId = forcedPlacementViewPortTypeId;
            }

            //We failed to find a spot above, and we have the overflow option turned on
            if (overflow && !viewTrackerIsPlaced)
            {
                ZoneTracker overflowZone = Zones.Where(z => z.IsOverflow).FirstOrDefault();
                viewPortTypeId = ElementId.InvalidElementId;
                // Without overflow settings, the first element type whose family name matches the
                // localized viewport string is used.
                if (overflowZone != null && overflowZone.Settings != null && overflowZone.Settings.ViewportTypeId != null)
                {
                    viewPortTypeId = doc.GetElement(overflowZone.Settings.ViewportTypeId).Id;
                }
                else
                {
                    viewPortTypeId = new FilteredElementCollector(doc).OfClass(typeof(ElementType)).Cast<ElementType>().FirstOrDefault(q => q.FamilyName == LanguageConverter.ViewportString()).Id;
                }

                viewTrackerIsPlaced = overflowZone.SetViewPosition(doc, view, viewPortTypeId, false, false);
                if (viewTrackerIsPlaced)
                    view.IsInOverflow = true;
            }

            //We still haven't placed  it - we will still leave the viewport to the regular first zone,
            //But not set it's location.
            //We still leave the viewportTypeId for the tracker ot use later
            view.ViewportTypeId = viewPortTypeId;
            return viewTrackerIsPlaced;
        }

        /// <summary>
        /// Merges entries by panel index. A panel with inner panels registers each inner panel and
        /// keeps the settings first seen for that index. A leaf panel keeps the panel first seen
        /// but takes the latest settings.
        /// </summary>
        private List<ZoneTracker> GenerateZones(List<(ZonePanel, ZoneSettings)> zonesAndSettings)
        {
            List<ZoneTracker> zones = new List<ZoneTracker>();

            Dictionary<int, (ZonePanel, ZoneSettings)> lastZoneSettings = new Dictionary<int, (ZonePanel, ZoneSettings)>();
            foreach((ZonePanel,ZoneSettings) zAndS in zonesAndSettings)
            {
                if (zAndS.Item1.ZonePanelsInside.Any())
                {
                    foreach(ZonePanel zp in zAndS.Item1.ZonePanelsInside)
                    {
                        if (lastZoneSettings.ContainsKey(zp.Index))
                            lastZoneSettings[zp.Index] = (zp, lastZoneSettings[zp.Index].Item2);
                        else
                            lastZoneSettings.Add(zp.Index, (zp, zAndS.Item2));
                    }
                }
                else
                {
                    if (lastZoneSettings.ContainsKey(zAndS.Item1.Index))
                        lastZoneSettings[zAndS.Item1.Index] = (lastZoneSettings[zAndS.Item1.Index].Item1, zAndS.Item2);
                    else
                        lastZoneSettings.Add(zAndS.Item1.Index, zAndS);
                }
            }

            //Fix all zones
            foreach(var lastZone in lastZoneSettings)
            {
                (ZonePanel zonePanel, ZoneSettings settings) = lastZone.Value;

                Model.Settings.SheetSchema.Zone zone = zonePanel.Zone;

                //First convert all the percentages to actual revit units based on the size of the drawing area
                double width = zone.WidthPercentage * DrawingArea.Width;
                double height = zone.HeightPercentage * DrawingArea.Height;

                //Calculate the center point
                double x = BottomLeftCorner.X + DrawingArea.BorderLeft + (width / 2) + (zone.LeftPercentage * DrawingArea.Width);
                // TopPercentage is measured from the top, so it is flipped here. Example: area
                // height 2, BorderBottom 0.1, corner Y 0, Top 0.25, Height 0.5 gives height 1 and
                // y = 0.1 + 0.5 + 0.25·2 = 1.1.
                double y = BottomLeftCorner.Y + DrawingArea.BorderBottom + (height / 2) + ((1 - (zone.TopPercentage + zone.HeightPercentage)) * DrawingArea.Height);
                UV center = new UV(x, y);

                ZoneTracker zoneTracker = new ZoneTracker(width, height, center, settings, RevitId, false);
                zones.Add(zoneTracker);
            }

            // Appended after all regular zones, so overflow is never picked by the regular
            // placement loop.
            ZoneTracker overflowZone = new ZoneTracker(overflowZoneDimension, overflowZoneDimension,
                new UV(BottomLeftCorner.X + (overflowZoneDimension / 2), BottomLeftCorner.Y - (overflowZoneDimension / 2)), overflowZoneSettings, RevitId, true); 
            zones.Add(overflowZone);

            return zones;
        }
    }
}
