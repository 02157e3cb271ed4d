/*
 * Packs Revit views onto sheets. ProcessInput turns element units into groupings of a sheet with
 * its views, plus ungrouped sheets and ungrouped views, and Execute validates that input and the
 * selected layout. SheetPackExecute then wraps every sheet and view in a tracker and positions
 * views zone by zone, duplicating sheets when a view does not fit and overflow is allowed. It then
 * creates the real viewports and schedule instances inside one transaction group and logs one
 * result per view. The SheetPackInput tracker lists are shared state, and they grow as sheets are
 * duplicated, so the later phases see sheets made by the earlier ones.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Settings.SheetSchema;
using RalveZo.Glyph.Revit.Commands.Sheets.Helpers;
using RalveZo.Glyph.Revit.Core;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Glyph.Core.State;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Sheets;
using RalveZo.Revit.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using ViewType = Autodesk.Revit.DB.ViewType;

namespace RalveZo.Glyph.Revit.Commands.Sheets
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, which is why sheet creation,
    /// title updates and viewport creation each start their own Transaction inside the
    /// TransactionGroup.
    /// </summary>
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class SheetPackCommand : GlyphExternalCommand
    {
        // IMPORTANT NOTES:
        // grouped views can be both sheets that should stay as multiple sheets or views that may or may not overflow.
        // views will be grouped together no matter what.

        #region Properties

        static List<ViewType> ValidViewTypes { get; } = new List<ViewType>
        {
            ViewType.FloorPlan,
            ViewType.CeilingPlan,
            ViewType.Elevation,
            ViewType.ThreeD,
            ViewType.Schedule,
            ViewType.DraftingView,
            ViewType.Legend,
            ViewType.EngineeringPlan,
            ViewType.AreaPlan,
            ViewType.Section,
            ViewType.Detail,
            ViewType.Rendering
        };

        /// <summary>
        /// Legend and schedule view types. Grouped packing uses this list to tell whether a sheet
        /// already holds anything other than legends and schedules before it decides how to
        /// duplicate the sheet.
        /// </summary>
        static List<ViewType> LegendOrScheduelViewTypes { get; } = new List<ViewType>
        {
            ViewType.Legend,
            ViewType.Schedule
        };

        /// <summary>
        /// The zone anchor points the packer accepts. Execute rejects a layout if any zone uses an
        /// anchor point outside this list.
        /// </summary>
        static List<AnchorPoint> SupportedAnchorPoints { get; } = new List<AnchorPoint>
        {
            AnchorPoint.TopLeft,
            AnchorPoint.TopRight,
            AnchorPoint.BottomRight,
            AnchorPoint.BottomLeft,
            AnchorPoint.Center
        };

        #endregion

        /// <summary>
        /// Checks run in a fixed order: the settings type, input processing, the selected layout,
        /// the per-zone spacing and anchor, at least one sheet, and then views or legend/schedule
        /// zones. Each failure is logged and thrown with Status.Failed before any Revit change is
        /// made. Only after all checks pass does SheetPackExecute run, and progress is forced to
        /// 100 when it returns.
        /// </summary>
        public override List<GlyphElementUnit> Execute(IGlyphTaskSettings taskSettings, List<GlyphElementUnit> elementLists, Action<int> updateProgressBar)
        {
            // Any settings object other than SheetPackSettings ends the task here with a logged
            // failure.
            if (taskSettings is not SheetPackSettings sheetPackSettings)
            {
                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = SheetPackError.InvalidSettings.GetDescription() });
                throw new InvalidSheetPackSettingsException(Status.Failed);
            }

            SheetPackInput sheetPackInput;
            // A GlyphException raised during input processing is rethrown with Failed status and
            // its message kept. Any other exception is reported generically as an invalid element
            // list.
            try
            {
                sheetPackInput = ProcessInput(RevitState.Document, sheetPackSettings, elementLists);
            }
            catch (GlyphException glyphException)
            {
                throw new GlyphException(Status.Failed, glyphException.Message);
            }
            catch (Exception ex)
            {
                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = SheetPackError.InvalidElementList.GetDescription() });
                throw new InvalidElementListException(Status.Failed);
            }

            // ProcessInput has already run at this point, so its per-element warnings are logged
            // even when no layout is selected.
            if (sheetPackSettings.SelectedSheetPackLayout is null)
            {
                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = SheetPackError.NoSelectedSheetPackLayout.GetDescription() });
                throw new NoSheetPackLayoutSelectedException(Status.Failed);
            }

            // Each entry is a (ZonePanel, ZoneSettings) pair. Only the settings half, Item2, is
            // validated here.
            var zonesAndSettings = sheetPackSettings.SelectedSheetPackLayout.NewZonesAndSettings;
            foreach (var zas in zonesAndSettings)
            {
                var zoneSettings = zas.Item2;
                // Spacing is accepted within 0 to 100 inclusive. For example, 0 and 100 pass,
                // while -1 or 101 fail the whole task.
                if (zoneSettings.HorizontalSpacing < 0 || zoneSettings.HorizontalSpacing > 100)
                {
                    GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = SheetPackError.InvalidHorizontalSpacing.GetDescription() });
                    throw new InvalidHorizontalSpacingException(Status.Failed);
                }
                if (zoneSettings.VerticalSpacing < 0 || zoneSettings.VerticalSpacing > 100)
                {
                    GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = SheetPackError.InvalidVerticalSpacing.GetDescription() });
                    throw new InvalidVerticalSpacingException(Status.Failed);
                }

                var anchorPoint = zoneSettings.AnchorPoint;
                if (!SupportedAnchorPoints.Contains(zoneSettings.AnchorPoint))
                {
                    GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = SheetPackError.UnsupportedZoneAnchordPoint.GetDescription() });
                    throw new UnsupportedZoneAnchordPointException(Status.Failed);
                }
            }

            // These are deferred queries that combine the ungrouped items with the items inside
            // every grouping. They are only evaluated by the Any checks below.
            var allViews = sheetPackInput.UngroupedViews
                .Concat(sheetPackInput.SheetPackGroupings.SelectMany(spg => spg.Views)).Select(v => v);
            var allSheets = sheetPackInput.UngroupedSheets
                .Concat(sheetPackInput.SheetPackGroupings.SelectMany(spg => spg.Sheets)).Select(s => s);

            // With neither sheets nor views the error is NoValidSheetsOrViews. With views but no
            // sheets it is NoValidSheets, because views always need a sheet to land on.
            if (!allViews.Any() && !allSheets.Any())
            {
                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = SheetPackError.NoValidSheetsOrViews.GetDescription() });
                throw new NoValidSheetsOrViewsException(Status.Failed);
            }
            if (!allSheets.Any())
            {
                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = SheetPackError.NoValidSheets.GetDescription() });
                throw new NoValidSheetsException(Status.Failed);
            }

            // Collects the pack item lists of the zones that have one. Item1 of each pack item is
            // its ZoneViewItemType.
            var zoneSettingsList = zonesAndSettings.Select(zas => zas.Item2.ZonePackItemSettings).Where(x => x is not null);

            // True when any zone lists a Legend or Schedule item. With no item lists at all it is
            // false, so SelectMany never runs on an empty sequence.
            bool contains = !zoneSettingsList.Any()
                ? false
                : zoneSettingsList
                .SelectMany(z => z)
                .Select(x => x)
                .ToList()
                .Any(zvit => zvit.Item1 == ZoneViewItemType.Legend || zvit.Item1 == ZoneViewItemType.Schedule);

            // A run with sheets but no views is still allowed when some zone will place legends or
            // schedules by itself.
            if (!allViews.Any() && !contains)
            {
                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = SheetPackError.NoValidViews.GetDescription() });
                throw new NoValidViewsException(Status.Failed);
            }

            var newElements = SheetPackExecute(RevitState.Document, sheetPackSettings, sheetPackInput, updateProgressBar);

            updateProgressBar(100);
            return newElements;
        }

        #region Sheet Pack Logic

        /// <summary>
        /// Runs in phases: build trackers, place zone legends and schedules, position grouped
        /// views, position ungrouped views, and create viewports. Progress is reported as 0, 15,
        /// 30, 45, 60 and 80. Positioning only updates trackers. Revit elements are created only
        /// for duplicated sheets and in the final placement loop. It always returns an empty list;
        /// its results go to the task log.
        /// </summary>
        public List<GlyphElementUnit> SheetPackExecute(Document doc, SheetPackSettings sheetPackSettings, SheetPackInput sheetPackInput, Action<int> updateProgressBar)
        {
            int progress = 0;
            updateProgressBar(progress);

            var zonesAndSettings = sheetPackSettings.SelectedSheetPackLayout.NewZonesAndSettings;

            // Transform Sheets and Views into to Parent Types SheetTrack and ViewTrack
            sheetPackInput.UngroupedViewTrackers = CreateViewTrackers(sheetPackInput.UngroupedViews);
            // Every sheet tracker receives the full zone list of the selected layout, so all
            // sheets share one zone layout.
            sheetPackInput.UngroupedSheetTrackers = CreateSheetTrackers(sheetPackInput.UngroupedSheets, zonesAndSettings);

            // A grouping without sheets gets only view trackers. Its views are later placed onto
            // ungrouped sheets.
            foreach (var spg in sheetPackInput.SheetPackGroupings)
            {
                spg.ViewTrackers = CreateViewTrackers(spg.Views);
                if (spg.Sheets.Any())
                {
                    spg.SheetTrackers = CreateSheetTrackers(spg.Sheets, zonesAndSettings);
                }
            }

            progress = 15;
            updateProgressBar(progress);

            //iterate through legend and schedule zones, place on the sheets
            foreach (var st in sheetPackInput.AllSheetTrackers)
            {
                // For every sheet tracker, finds the zones whose pack items include a Legend or
                // Schedule entry. Those views are positioned on the sheet before any grouped or
                // ungrouped view.
                var legendScheduleZones = st.Zones
                    .Where(z => z.Settings.ZonePackItemSettings is not null)
                    .Where(z => z.Settings.ZonePackItemSettings.Any(s => s.Item1 == ZoneViewItemType.Legend || s.Item1 == ZoneViewItemType.Schedule)).ToList();

                if (legendScheduleZones.Any())
                {
                    // Item3 of a legend or schedule pack item is the unique id string of the view
                    // to place, resolved below through doc.GetElement.
                    var legendScheduleZoneViewNames = legendScheduleZones.SelectMany(zt => zt.Settings.ZonePackItemSettings
                        .Where(s => s.Item1 == ZoneViewItemType.Legend || s.Item1 == ZoneViewItemType.Schedule)
                        .Select(s => s.Item3)).ToList();

                    var legendScheduleZoneViewTrackers = new List<ViewTracker>();
                    foreach (var lszvn in legendScheduleZoneViewNames)
                    {
                        // Blank ids and ids that resolve to nothing are skipped, so a zone with a
                        // bad entry only loses that entry.
                        if (lszvn is null || lszvn.Equals("")) continue;

                        var view = doc.GetElement(lszvn);
                        if (view is null) continue;
                        legendScheduleZoneViewTrackers.Add(new ViewTracker(view.Id));
                    }
                    if (legendScheduleZoneViewTrackers.Any())
                    {
                        // Overflow is true, so these legends and schedules are kept on the sheet
                        // even when they do not fit its drawing area.
                        TryToPositionViewsOnSheet(doc, st, legendScheduleZoneViewTrackers, overflow: true);
                    }
                }
            }

            progress = 30;
            updateProgressBar(progress);

            // Ids of views whose viewport creation succeeded, and ids of views where it failed or
            // threw. Together they decide the per-view log status and which input views count as
            // never placed.
            var viewIdsWhosParametersWereChangedList = new List<ElementId>();
            var successfullyPlacedViewIdsList = new List<ElementId>();
            // Sheet duplication, title updates and viewport creation each commit their own
            // Transaction inside this group. RollBack therefore undoes all of them, and Assimilate
            // merges them into a single undo step.
            using (TransactionGroup transGroup = new TransactionGroup(doc))
            {
                transGroup.Start("Place Views on Sheets");
                try
                {
                    //place groupings
                    foreach (var spg in sheetPackInput.SheetPackGroupings)
                    {
                        // SheetTrack points to and data the will be saved to the sheet
                        //move around zones, add title block and prelim info to sheets here (duplicates for overflow)
                        if (spg.Sheets.Any())
                        {
                            // With LeaveViewsOnSheet, the whole group goes onto the group's first
                            // sheet with overflow, so no extra sheet is ever made for it.
                            if (sheetPackSettings.SheetPackOverflowSetting == SheetPackOverflowSetting.LeaveViewsOnSheet)
                            {
                                TryToPositionViewsOnSheet(doc, spg.SheetTrackers.First(), spg.ViewTrackers, overflow: true);
                            }
                            else
                            {
                                // Otherwise views are placed one at a time without overflow onto
                                // the current sheet. When one does not fit, a duplicate of the
                                // current sheet becomes the new current sheet and is added to the
                                // group's trackers.
                                var ungroupedSheetTracker = spg.SheetTrackers.First();

                                foreach (var viewTracker in spg.ViewTrackers)
                                {
                                    // try to place view
                                    var placedAView = TryToPositionViewsOnSheet(doc, ungroupedSheetTracker, [viewTracker], overflow: false);
                                    if (!placedAView)
                                    {
                                        // view group should place schedules and legends again so they line up across duplicated sheets
                                        var cantFitOnCurrentSheet = ungroupedSheetTracker.PositionedViews.Where(vt => !LegendOrScheduelViewTypes.Contains((doc.GetElement(vt.RevitId) as View).ViewType));
                                        if (!cantFitOnCurrentSheet.Any())
                                        {
                                            TryToPositionViewsOnSheet(doc, ungroupedSheetTracker, [viewTracker], overflow: true);
                                            var newSheetTracker = DuplicateSheetTracker(doc, ungroupedSheetTracker, zonesAndSettings);
                                            spg.SheetTrackers.Add(newSheetTracker);
                                            ungroupedSheetTracker = newSheetTracker;
                                        }
                                        else
                                        {
                                            // The sheet already holds real views, so the view is
                                            // retried on a new duplicate. If it fails there too,
                                            // it is overflowed onto that duplicate and yet another
                                            // duplicate is started. For example, with views A, B
                                            // and C where only A fits on sheet S1: B moves to a
                                            // new S2, and if C then fails on S2 it goes to a new
                                            // S3.
                                            var newSheetTracker = DuplicateSheetTracker(doc, ungroupedSheetTracker, zonesAndSettings);
                                            spg.SheetTrackers.Add(newSheetTracker);
                                            ungroupedSheetTracker = newSheetTracker;
                                            var placedAViewAgain = TryToPositionViewsOnSheet(doc, ungroupedSheetTracker, [viewTracker], overflow: false);
                                            if (!placedAViewAgain)
                                            {
                                                TryToPositionViewsOnSheet(doc, ungroupedSheetTracker, [viewTracker], overflow: true);
                                                var newSheetTracker2 = DuplicateSheetTracker(doc, ungroupedSheetTracker, zonesAndSettings);
                                                spg.SheetTrackers.Add(newSheetTracker2);
                                                ungroupedSheetTracker = newSheetTracker2;
                                            }
                                        }
                                    }
                                }
                            }

                        }
                        else if (sheetPackSettings.SheetPackItemSetting == SheetPackItemSetting.SingleItemPerSheet)
                        {
                            // For a grouping without sheets, the target is the first ungrouped
                            // sheet with no positioned views. If there is none, the last ungrouped
                            // sheet is used. The target is null only when there are no ungrouped
                            // sheet trackers at all.
                            var ungroupedSheetTrackerToAddSpgViewsTo =
                                sheetPackInput.UngroupedSheetTrackers.Where(st => !st.PositionedViews.Any()).FirstOrDefault()
                                ?? sheetPackInput.UngroupedSheetTrackers.LastOrDefault();

                            if (ungroupedSheetTrackerToAddSpgViewsTo is null)
                            {
                                // LeaveViewsOnSheet forbids making a sheet, so the group is logged
                                // and skipped. Otherwise the last tracker in AllSheetTrackers is
                                // duplicated and added to the ungrouped sheets.
                                if (sheetPackSettings.SheetPackOverflowSetting == SheetPackOverflowSetting.LeaveViewsOnSheet)
                                {
                                    GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = SheetPackError.LastSheetWasUsed.GetDescription() });
                                    continue;
                                }
                                else
                                {
                                    var newSheetTracker = DuplicateSheetTracker(doc, sheetPackInput.AllSheetTrackers.Last(), zonesAndSettings);
                                    sheetPackInput.UngroupedSheetTrackers.Add(newSheetTracker);
                                    ungroupedSheetTrackerToAddSpgViewsTo = newSheetTracker;
                                }
                            }

                            // Overflow is true, so every view of the group lands on this one sheet
                            // regardless of fit.
                            TryToPositionViewsOnSheet(doc, ungroupedSheetTrackerToAddSpgViewsTo, spg.ViewTrackers, overflow: true);
                        }
                        else
                        {
                            // When several items may share a sheet, the group is tried on the last
                            // ungrouped sheet that already holds views. If no sheet holds views
                            // yet, the first ungrouped sheet is used.
                            var ungroupedSheetTrackerToAddSpgViewsTo =
                                sheetPackInput.UngroupedSheetTrackers.Where(st => st.PositionedViews.Any()).LastOrDefault()
                                ?? sheetPackInput.UngroupedSheetTrackers.FirstOrDefault();

                            if (ungroupedSheetTrackerToAddSpgViewsTo is null)
                            {
                                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = SheetPackError.LastSheetWasUsed.GetDescription() });
                                continue;
                            }

                            // allMustFit makes the attempt all or nothing. If any view fails, the
                            // views already positioned in this call are removed again, so a group
                            // is never split across sheets here.
                            var placedAllViews = TryToPositionViewsOnSheet(doc, ungroupedSheetTrackerToAddSpgViewsTo, spg.ViewTrackers, overflow: false, allMustFit: true);
                            if (!placedAllViews)
                            {
                                var newUngroupedSheetTracker = sheetPackInput.UngroupedSheetTrackers.Where(st => !st.PositionedViews.Any()).FirstOrDefault();

                                SheetTracker sheetTracker = null;

                                // A new sheet is duplicated only when no empty ungrouped sheet
                                // exists and the overflow setting is the enum's default value. In
                                // every other case the group is overflowed onto the sheet it was
                                // first tried on.
                                if (newUngroupedSheetTracker is null && sheetPackSettings.SheetPackOverflowSetting == default(SheetPackOverflowSetting))
                                {
                                    // create new sheet
                                    var newSheetTracker = DuplicateSheetTracker(doc, ungroupedSheetTrackerToAddSpgViewsTo, zonesAndSettings);
                                    sheetPackInput.UngroupedSheetTrackers.Add(newSheetTracker);
                                    sheetTracker = newSheetTracker;
                                }
                                else
                                {
                                    sheetTracker = ungroupedSheetTrackerToAddSpgViewsTo;
                                }

                                TryToPositionViewsOnSheet(doc, sheetTracker, spg.ViewTrackers, overflow: true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Rolling back removes any sheets created by DuplicateSheetTracker during this
                    // phase before the error is wrapped and rethrown.
                    if (transGroup.HasStarted())
                    {
                        transGroup.RollBack();
                    }

                    throw new GlyphException("Could not calculate View positions for grouped views", ex);
                }

                progress = 45;
                updateProgressBar(progress);

                //place ungrouped views
                try
                {
                    // Each ungrouped view is tried without overflow on the last ungrouped sheet
                    // that holds views, or on the first ungrouped sheet when none holds any.
                    // Sheets therefore fill in order.
                    foreach (var vt in sheetPackInput.UngroupedViewTrackers)
                    {
                        // Without any ungrouped sheet there is nowhere to put the view, so each
                        // such view is logged and skipped.
                        if (!sheetPackInput.UngroupedSheetTrackers.Any())
                        {
                            GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = SheetPackError.LastSheetWasUsed.GetDescription() });
                            continue;
                        }

                        var sheetsWithGroupViews = sheetPackInput.UngroupedSheetTrackers.Where(st => st.PositionedViews.Any()).ToList();

                        // SheetTrack points to and data the will be saved to the sheet
                        var ungroupedSheetTrackerToAddSpgViewsTo =
                            sheetsWithGroupViews.Any()
                            ? sheetsWithGroupViews.Last()
                            : sheetPackInput.UngroupedSheetTrackers.First();

                        // On failure the fallback order is: an empty ungrouped sheet, then the
                        // last sheet when LeaveViewsOnSheet is set, then a new duplicate of the
                        // last sheet. For example, if S1 holds views and S2 is empty, a view that
                        // does not fit on S1 goes to S2, and the next view starts on S2.
                        var placedSingleView = TryToPositionViewsOnSheet(doc, ungroupedSheetTrackerToAddSpgViewsTo, [vt], overflow: false);
                        if (!placedSingleView)
                        {
                            var freeUngroupedSheetTracker = sheetPackInput.UngroupedSheetTrackers
                                .Where(st => !st.PositionedViews.Any())
                                .FirstOrDefault();

                            var lastSheet = sheetPackInput.UngroupedSheetTrackers.Last();

                            bool hasFreeSheet = freeUngroupedSheetTracker is not null;
                            SheetTracker sheetTracker = null;

                            if (hasFreeSheet)
                            {
                                sheetTracker = freeUngroupedSheetTracker;
                            }
                            else if (sheetPackSettings.SheetPackOverflowSetting == SheetPackOverflowSetting.LeaveViewsOnSheet)
                            {
                                sheetTracker = lastSheet;
                            }
                            else
                            {
                                // create new sheet
                                var sheet = doc.GetElement(lastSheet.RevitId) as ViewSheet;
                                var titleBlockID = sheet.GetTitleBlockInstance().Symbol.Id;

                                var newSheetTracker = DuplicateSheetTracker(doc, lastSheet, zonesAndSettings);
                                sheetPackInput.UngroupedSheetTrackers.Add(newSheetTracker);
                                sheetTracker = newSheetTracker;
                            }

                            // The chosen sheet always takes the view with overflow, so every
                            // ungrouped view ends up positioned somewhere once an ungrouped sheet
                            // exists.
                            TryToPositionViewsOnSheet(doc, sheetTracker, [vt], overflow: true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (transGroup.HasStarted())
                    {
                        transGroup.RollBack();
                    }

                    throw new GlyphException("Could not calculate View positions for ungrouped views", ex);
                }

                progress = 60;
                updateProgressBar(progress);

                //place views on sheets
                try
                {
                    // Turns every tracker position into a real viewport or schedule instance at
                    // the tracker's PlacementPoint, using its ViewportTypeId. A failure on one
                    // view is recorded and the loop continues, so one bad view does not abort the
                    // others.
                    foreach (var st in sheetPackInput.AllSheetTrackers)
                    {
                        foreach (var vt in st.PositionedViews)
                        {
                            try
                            {
                                var element = doc.GetElement(vt.RevitId);
                                // Elements that are not views are skipped without being recorded
                                // in either list.
                                if (element is not View view)
                                {
                                    continue;
                                }

                                UpdateTitleOnSheet(doc, view);

                                // A false result and an exception are both recorded as a failed
                                // placement.
                                var placed = PlaceView(doc, vt, st.RevitId, vt.PlacementPoint, vt.ViewportTypeId);
                                if (placed)
                                {
                                    successfullyPlacedViewIdsList.Add(vt.RevitId);
                                }
                                else
                                {
                                    viewIdsWhosParametersWereChangedList.Add(vt.RevitId);
                                }
                            }
                            catch (Exception ex)
                            {
                                viewIdsWhosParametersWereChangedList.Add(vt.RevitId);
                            }

                        }
                    }

                    // Assimilate merges every inner transaction of the placement phase into one
                    // undo step.
                    transGroup.Assimilate();
                }
                catch (Exception ex)
                {
                    if (transGroup.HasStarted())
                    {
                        transGroup.RollBack();
                    }

                    throw new GlyphException("Could not place Views on Sheets", ex);
                }

                progress = 80;
                updateProgressBar(progress);
            }
            // Logs one entry per positioned view against its sheet. A successful view counts as
            // fully successful only when its zone is not an overflow zone. Otherwise it is
            // reported as placed outside the title block.
            foreach (SheetTracker sheetTracker in sheetPackInput.AllSheetTrackers)
            {
                var sheetName = (doc.GetElement(sheetTracker.RevitId) as ViewSheet).Title;
                foreach (ViewTracker viewTracker in sheetTracker.PositionedViews)
                {
                    Status status;
                    string notes;

                    var viewName = (doc.GetElement(viewTracker.RevitId) as View).Name;
                    if (successfullyPlacedViewIdsList.Contains(viewTracker.RevitId))
                    {
                        // Find the zone containing the viewTracker
                        var zone = sheetTracker.Zones
                            .Where(z => z.PositionedViews.Contains(viewTracker)).FirstOrDefault();

                        var checkOverflow = zone.IsOverflow;

                        if (!checkOverflow)
                        {
                            status = Status.Success;
                            notes = $"Placed View Name: '{viewName}'";
                        }
                        else
                        {
                            status = Status.SuccessSeeNotes;
                            notes = $"View Placed outside Title Block: '{viewName}'";
                        }
                    }
                    else
                    {
                        status = Status.Failed;
                        notes = $"Failed to place view '{viewName}'";
                    }

                    GlyphLogger.Log(new TaskLog
                    {
                        Status = status,
                        ElementAction = ElementAction.PlacedView,
                        ElementId = sheetTracker.RevitId.ToString(),
                        ElementName = sheetName,
                        Notes = notes
                    });
                }
            }

            // Input views that appear in neither list were never positioned on any sheet, and each
            // one gets its own failure entry.
            var allTrackedViews = successfullyPlacedViewIdsList.Concat(viewIdsWhosParametersWereChangedList);
            var untrackedViews = sheetPackInput.AllViews.Where(v => !allTrackedViews.Contains(v.Id));

            foreach (var uv in untrackedViews)
            {
                string name = "";
                var view = doc.GetElement(uv.Id) as View;
                if (view is not null)
                {
                    name = view.Title;
                }

                GlyphLogger.Log(new TaskLog
                {
                    Status = Status.Failed,
                    ElementAction = ElementAction.PlacedView,
                    ElementId = uv.Id.GetElementIdInteger().ToString(),
                    ElementName = name,
                    Notes = "Could not place view on any sheets"
                });
            }

            // No element units are reported back; all results are in the task log.
            var returnElementUnits = new List<GlyphElementUnit>();
            return returnElementUnits;
        }

        /// <summary>
        /// Only updates trackers and does not change the Revit model. Views that Revit cannot add
        /// to the sheet are skipped, except schedules, which are later placed as schedule instances
        /// instead of viewports. A skipped view, or a GlyphException thrown by SetViewPosition,
        /// makes the result false. Returns true only when every view in the list was positioned.
        /// For example, with three views where one fails and allMustFit is off, two stay positioned
        /// and the result is false.
        /// </summary>
        private bool TryToPositionViewsOnSheet(Document doc, SheetTracker sheet, List<ViewTracker> views, bool overflow, bool allMustFit = false)
        {
            var viewsSuccessfullyPlacedOnTheSheet = new List<ViewTracker>();
            var sucess = true;
            foreach (var view in views)
            {
                var viewAsView = doc.GetElement(view.RevitId) as View;
                if (!Viewport.CanAddViewToSheet(doc, sheet.RevitId, view.RevitId) && viewAsView is not ViewSchedule)
                {
                    continue;
                }

                bool placedAView = false;
                try
                {
                    placedAView = sheet.SetViewPosition(doc, view, overflow, sucess);
                }
                catch (GlyphException ex)
                {
                    continue;
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                if (placedAView)
                {
                    viewsSuccessfullyPlacedOnTheSheet.Add(view);
                }
                else if (allMustFit)
                {
                    // Under allMustFit the first failure undoes this call's earlier placements:
                    // each view's location is unset and it is removed from every zone's placed
                    // view arrays. The loop then stops, so later views are not tried.
                    foreach (var alreadyPlacedView in viewsSuccessfullyPlacedOnTheSheet)
                    {
                        alreadyPlacedView.UnsetLocation();
                        foreach (var zone in sheet.Zones)
                        {
                            foreach (var viewArray in zone.PlacedViewArrays)
                            {
                                if (viewArray.PlacedViews.Where(v => v.RevitId == alreadyPlacedView.RevitId).Any())
                                {
                                    viewArray.PlacedViews.Remove(alreadyPlacedView);
                                }
                            }
                        }
                    }
                    viewsSuccessfullyPlacedOnTheSheet.Clear();
                    break;
                }
            }

            return viewsSuccessfullyPlacedOnTheSheet.Count == views.Count;
        }
        /// <summary>
        /// Works in one of two modes. With a sheet-to-views mapper, each element unit whose first
        /// input id is a sheet becomes a grouping of that sheet and its mapped views. Without it,
        /// each unit is classified by which of its input and output id sets resolve. In both modes,
        /// groupings that end up with no views are dissolved at the end, and their sheets become
        /// ungrouped sheets.
        /// </summary>
        public static SheetPackInput ProcessInput(Document doc, SheetPackSettings settings, List<GlyphElementUnit> elementLists)
        {
            var sheetPackInput = new SheetPackInput();

            if (settings.GroupSheetsWithViewsIds is not null && settings.GroupSheetsWithViewsIds.Any()) //we need this when chaining
            {
                // the group number lines up with the index in the current list.
                var elementListsIdToIndex = elementLists.Where(x => x.InputUniqueIds.Any()).Select(x => x.InputUniqueIds.FirstOrDefault()).ToList();

                //select elementlist input ids where the input id is a sheet unique id 
                foreach (var glyphElementUnit in elementLists)
                {
                    var inputId = glyphElementUnit.InputUniqueIds.FirstOrDefault();
                    if (inputId is not null)
                    {
                        var sheet = doc.GetElement(inputId) as ViewSheet;
                        if (sheet is not null)
                        {
                            // log failure we cant possibly proceed
                            if (!settings.GroupSheetsWithViewsIds.ContainsKey(sheet.UniqueId))
                            {
                                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = SheetPackError.GroupMapperFailed.GetDescription() });
                                throw new GlyphException("Rerun sheet with views mapper.");
                            }

                            settings.GroupSheetsWithViewsIds.TryGetValue(sheet.UniqueId, out List<string> viewIds);
                            if (viewIds is null || !viewIds.Any())
                            {
                                GlyphLogger.Log(new TaskLog { ElementId = sheet.Id.ToString(), ElementName = sheet.Title, Status = Status.SuccessSeeNotes, Notes = "Sheet doesn't contain any views. Check sheet mapper in settings." });
                                continue;
                            }

                            var views = new List<View>();
                            // log failure we cant possibly proceed
                            foreach (var viewId in viewIds)
                            {
                                // Any mapped view id that is not among the incoming units aborts
                                // the run with a request to rerun the mapper. A view id that is
                                // present but does not resolve is only logged.
                                if (!elementListsIdToIndex.Contains(viewId))
                                {
                                    throw new GlyphException("Rerun sheet with views mapper.");
                                }
                                var view = doc.GetElement(viewId) as View;
                                if (view is null)
                                {
                                    GlyphLogger.Log(new TaskLog { ElementId = viewId, Status = Status.Failed, Notes = "View selected is Invalid" });
                                    continue;
                                }
                                views.Add(view);
                            }

                            // The sheet itself serves as the grouping element, and the mapped
                            // views become the grouping's views.
                            var sheetPackGrouping = new SheetPackGrouping(new List<ElementId> { sheet.Id }, sheet)
                            {
                                Views = views
                            };

                            sheetPackInput.SheetPackGroupings.Add(sheetPackGrouping);
                        }
                    }
                }

                return sheetPackInput;
            }
            else
            {
                foreach (var glyphElementUnit in elementLists)
                {
                    // A unit is dropped with a warning when neither its input ids nor its output
                    // ids resolve in the active document or an open linked document.
                    if (!FilterOutInvalidIds(doc, glyphElementUnit.InputUniqueIds).Any()
                        && !FilterOutInvalidIds(doc, glyphElementUnit.OutputUniqueIds).Any())
                    {
                        GlyphLogger.Log(new TaskLog { Status = Status.PartiallyCompleted, Notes = SheetPackWarning.EmptyElementUnit.GetDescription() });
                        continue;
                    }

                    // if only one set of ids is valid, the elements are added as ungrouped views or sheets
                    if (!FilterOutInvalidIds(doc, glyphElementUnit.InputUniqueIds).Any()
                        || !FilterOutInvalidIds(doc, glyphElementUnit.OutputUniqueIds).Any())
                    {
                        var validElementIds = glyphElementUnit.InputUniqueIds.ToList();
                        validElementIds.AddRange(glyphElementUnit.OutputUniqueIds);

                        var elements = ConvertUniqueIdsToElementsWithWarning(doc, validElementIds);
                        var viewsOrViewSheets = ConvertElementsToViewsOrViewSheetsWithWarnings(doc, elements, out bool areSheets);

                        //add views or sheets as sheetpackinput outputs
                        if (areSheets)
                        {
                            sheetPackInput.UngroupedSheets.AddRange(viewsOrViewSheets.Select(x => x as ViewSheet));
                        }
                        // if views, add to inputs
                        else
                        {
                            sheetPackInput.UngroupedViews.AddRange(viewsOrViewSheets);
                        }
                    }
                    // if both sets are valid, the views or sheets are grouped by the other set
                    else
                    {
                        // When both sides resolve, one side is packed and the other side groups
                        // it. ViewSheet derives from View, so a sheet on the input side also lands
                        // in viewElements. In that case areSheets reports that the packed side is
                        // sheets.
                        var inputElements = ConvertUniqueIdsToElementsWithWarning(doc, glyphElementUnit.InputUniqueIds);
                        var outputElements = ConvertUniqueIdsToElementsWithWarning(doc, glyphElementUnit.OutputUniqueIds);

                        List<Element> viewElements;
                        List<Element> sheetElements;

                        if (inputElements.FirstOrDefault() is View)
                        {
                            viewElements = inputElements;
                            sheetElements = outputElements;
                        }
                        else
                        {
                            sheetElements = inputElements;
                            viewElements = outputElements;
                        }

                        var validViewsOrSheets = ConvertElementsToViewsOrViewSheetsWithWarnings(doc, viewElements, out bool areSheets);

                        // find an existing "sheet package group" only if it has the same element set as this one
                        var validGroupingElementIds = sheetElements.Select(e => e.Id);
                        SheetPackGrouping existingSheetPackGrouping = null;

                        foreach (var spg in sheetPackInput.SheetPackGroupings)
                        {
                            // Two groupings match when they have the same number of grouping
                            // elements and every existing element is in the new set. For example,
                            // {A, B} matches {B, A} but not {A}.
                            if (spg.GroupingElements.Count() == validGroupingElementIds.Count())
                            {
                                if (!spg.GroupingElements.Where(x => !validGroupingElementIds.Contains(x)).Any())
                                {
                                    existingSheetPackGrouping = spg;
                                    break;
                                }
                            }
                        }

                        // if they exist we just add the new views.
                        if (existingSheetPackGrouping is not null)
                        {
                            // In a matched grouping, sheets replace the earlier sheet list, while
                            // views are appended to the existing views.
                            if (areSheets)
                            {
                                existingSheetPackGrouping.Sheets = validViewsOrSheets.Select(s => s as ViewSheet).ToList();
                            }
                            else
                            {
                                existingSheetPackGrouping.Views.AddRange(validViewsOrSheets);
                            }
                        }
                        else
                        {
                            SheetPackGrouping sheetPackGrouping;
                            if (areSheets)
                            {
                                // A new sheet grouping keeps only the first valid sheet, whereas a
                                // new view grouping keeps every valid view.
                                sheetPackGrouping = new SheetPackGrouping(
                                    validGroupingElementIds.ToList(),
                                    validViewsOrSheets.Select(s => s as ViewSheet).FirstOrDefault());
                            }
                            else
                            {
                                sheetPackGrouping = new SheetPackGrouping(validGroupingElementIds.ToList(), validViewsOrSheets);
                            }

                            sheetPackInput.SheetPackGroupings.Add(sheetPackGrouping);
                        }
                    }
                }
            }
            // Groupings without views have nothing to pack, so their sheets join the ungrouped
            // sheets and the grouping is removed.
            var returnGroupings = new List<SheetPackGrouping>();
            var ungroupedSheets = new List<SheetPackGrouping>();
            foreach (var sp in sheetPackInput.SheetPackGroupings)
            {
                if (sp.Views is null || !sp.Views.Any())
                {
                    ungroupedSheets.Add(sp);
                    sheetPackInput.UngroupedSheets.AddRange(sp.Sheets);
                    continue;
                }
                returnGroupings.Add(sp);
            }
            sheetPackInput.SheetPackGroupings = returnGroupings;

            return sheetPackInput;
        }
        #region Add to another class

        /// <summary>
        /// Keeps, in their original order, the ids that resolve through GetElementLinkedOrNot. A
        /// list with no resolvable ids comes back empty.
        /// </summary>
        public static List<string> FilterOutInvalidIds(Document doc, IEnumerable<string> uniqueIds)
        {
            var validStringIds = new List<string>();
            foreach (var id in uniqueIds)
            {
                var validElement = GetElementLinkedOrNot(doc, id);
                if (validElement is not null)
                {
                    validStringIds.Add(id);
                }
            }
            return validStringIds.ToList();
        }

        /// <summary>
        /// An id with no '@' is looked up in the active document. Otherwise the part before '@' is
        /// the element id and the part after it is a document title. For example, "abc@Site" looks
        /// up "abc" in the open document titled "Site", and it returns null when no open document
        /// has that title.
        /// </summary>
        public static Element GetElementLinkedOrNot(Document activeDocument, string uniqueId)
        {
            if (!uniqueId.Contains('@'))
            {
                var activeElement = activeDocument.GetElement(uniqueId);
                return activeElement;
            }

            var linkedDocuments = RevitState.Document.Application.Documents;

            var subs = uniqueId.Split('@');

            var doc = linkedDocuments.OfType<Document>().FirstOrDefault(x => x.Title.Equals(subs.LastOrDefault()));

            if (doc is null)
            {
                return null;
            }

            var element = doc.GetElement(subs.FirstOrDefault());

            return element;
        }

        /// <summary>
        /// Blank ids and ids that do not resolve are dropped silently. Because the check sits
        /// inside the non-null branch, a warning is logged only for ids carrying the fake prefix,
        /// and only when warnAboutFakeElements is set.
        /// </summary>
        public static List<Element> ConvertUniqueIdsToElementsWithWarning(Document doc, IEnumerable<string> uniqueIds, bool warnAboutFakeElements = false)
        {
            var elements = new List<Element>();
            foreach (var id in uniqueIds)
            {
                if (id.Equals("")) continue;

                var element = GetElementLinkedOrNot(doc, id);

                if (element is not null)
                {
                    var isFake = id.Contains(SheetCreationGenericCommand.fakeUniqueIdPrefix);
                    if ((!isFake && element is null) || (isFake && warnAboutFakeElements))
                    {
                        GlyphLogger.Log(new TaskLog { Status = Status.PartiallyCompleted, Notes = SheetPackWarning.InvalidUniqueId.GetDescription(), ElementId = id });
                    }

                    if (element is not null)
                    {
                        elements.Add(element);
                    }
                }
            }
            return elements;
        }


        /// <summary>
        /// Elements that are not views are logged and dropped. The first remaining view decides
        /// areSheets, and every view is then validated as a sheet or as a plain view to match. An
        /// empty result sets areSheets to false.
        /// </summary>
        public static List<View> ConvertElementsToViewsOrViewSheetsWithWarnings(Document doc, IEnumerable<Element> viewsOrSheetElements, out bool areSheets)
        {
            var views = new List<View>();
            foreach (var e in viewsOrSheetElements)
            {
                var view = e as View;
                if (view is not null)
                {
                    views.Add(view);
                    continue;
                }

                GlyphLogger.Log(new TaskLog { Status = Status.PartiallyCompleted, Notes = SheetPackWarning.ExpectedView.GetDescription(), ElementId = e.Id.ToString() });
            }

            if (!views.Any())
            {
                areSheets = false;
                return views;
            }
            // only the first element in the views list is checked rather than every item for performance reasons
            areSheets = views.FirstOrDefault() is ViewSheet ? true : false;

            var processedViews = new List<View>();
            foreach (var view in views)
            {
                if (areSheets)
                {
                    //check if view is a valid sheet for packing
                    if (!IsValidSheetPackingSheet(view as ViewSheet))
                    {
                        GlyphLogger.Log(new TaskLog { Status = Status.PartiallyCompleted, Notes = SheetPackWarning.InvalidSheet.GetDescription(), ElementId = view.Id.GetElementIdInteger().ToString() });
                        continue;
                    }
                    processedViews.Add(view);
                }
                else
                {
                    //check if view is a valid view for packing
                    if (!IsValidSheetPackingView(view))
                    {
                        GlyphLogger.Log(new TaskLog { Status = Status.PartiallyCompleted, Notes = SheetPackWarning.InvalidView.GetDescription(), ElementId = view.Id.GetElementIdInteger().ToString() });
                        continue;
                    }
                    processedViews.Add(view);
                }
            }
            return processedViews;
        }
        /// <summary>
        /// A view can be packed only when its type is in ValidViewTypes and it is not a view
        /// template.
        /// </summary>
        private static bool IsValidSheetPackingView(View view)
        {
            if (!ValidViewTypes.Contains(view.ViewType))
            {
                return false;
            }
            if (view.IsTemplate)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// A sheet can be packed only when it is a real drawing sheet, meaning it is neither a
        /// template nor a placeholder.
        /// </summary>
        private static bool IsValidSheetPackingSheet(ViewSheet sheet)
        {
            if (sheet.IsTemplate)
            {
                return false;
            }
            if (sheet.IsPlaceholder)
            {
                return false;
            }

            if (sheet.ViewType != ViewType.DrawingSheet)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps grouping elements that have a model bounding box, which is the bounding box
        /// requested with a null view. Elements without one are logged and left out.
        /// </summary>
        public static List<Element> ValidateGroupingElements(Document doc, List<Element> groupingElements)
        {
            var validGroupings = new List<Element>();
            foreach (var grouping in groupingElements)
            {
                bool isValid = true;
                if (grouping.get_BoundingBox(null) is null)
                {
                    isValid = false;
                }
                if (isValid)
                {
                    validGroupings.Add(grouping);
                }
                else
                {
                    GlyphLogger.Log(new TaskLog { Status = Status.PartiallyCompleted, Notes = SheetPackWarning.InvalidGroupingElement.GetDescription(), ElementId = grouping.Id.ToString() });
                }
            }

            return validGroupings;
        }
        #endregion

        #region create tracker groups

        /// <summary>
        /// One tracker per view, keyed only by its ElementId.
        /// </summary>
        private static List<ViewTracker> CreateViewTrackers(IEnumerable<View> views)
        {
            var viewTrackers = views.Select(v => new ViewTracker(v.Id));
            return viewTrackers.ToList();
        }
        /// <summary>
        /// Builds a TitleBlockDrawingArea per distinct title block type and matches each sheet to
        /// its area by the type's integer id. The minimum corner of the title block's bounding box
        /// in the sheet view becomes the tracker's reference point for positioning.
        /// </summary>
        private static List<SheetTracker> CreateSheetTrackers(IEnumerable<ViewSheet> sheets, List<(ZonePanel, ZoneSettings)> zonesAndZoneSettings)
        {
            var titleBlockFamilySymbols = sheets.Select(s => s.GetTitleBlockInstance().Symbol)
                .GroupBy(fs => fs.Id)
                .Select(g => g.First());

            var titleBlockDrawingAreas = titleBlockFamilySymbols.Select(tbt => new TitleBlockDrawingArea(tbt));

            var sheetTrackers = new List<SheetTracker>();
            foreach (var sheet in sheets)
            {
                var titleBlockInstance = sheet.GetTitleBlockInstance();
                var tbda = titleBlockDrawingAreas.Where(tbda => tbda.TitleBlockTypeId == titleBlockInstance.Symbol.Id.GetElementIdInteger()).FirstOrDefault();

                var minPoint = titleBlockInstance.get_BoundingBox(sheet).Min;

                var sheetTracker = new SheetTracker(sheet.Id, zonesAndZoneSettings, tbda, minPoint);

                sheetTrackers.Add(sheetTracker);
            }

            return sheetTrackers;
        }

        /// <summary>
        /// Creates a real sheet with the same title block type and name, in its own committed
        /// transaction, and returns a new tracker for it with the same zones. The new sheet's
        /// number is the incremented source number. If that is taken, the source number with "A"
        /// appended is tried, for example "A101A". If that is taken as well, Revit's default
        /// numbering is kept.
        /// </summary>
        private static SheetTracker DuplicateSheetTracker(Document doc, SheetTracker sheetTracker, List<(ZonePanel, ZoneSettings)> zonesAndZoneSettings)
        {
            var sheet = doc.GetElement(sheetTracker.RevitId) as ViewSheet;
            var titleBlockID = sheet.GetTitleBlockInstance().Symbol.Id;

            string newSheetNumber = StringUtil.IncrementAlphanumString(sheet.SheetNumber);

            var existingSheetNumbers = new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).ToElements()
                .Select(e => e as ViewSheet)
                .Where(vs => vs is not null)
                .Select(vs => vs.SheetNumber);

            string freeSheetNumber = null;
            if (!existingSheetNumbers.Contains(newSheetNumber))
            {
                freeSheetNumber = newSheetNumber;
            }
            else
            {
                freeSheetNumber = $"{sheet.SheetNumber}A";
                if (existingSheetNumbers.Contains(freeSheetNumber))
                {
                    freeSheetNumber = null;
                }
            }
            ViewSheet newSheet;
            SheetTracker newSheetTracker;
            using (Transaction t = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
            {
                t.Start("Create Sheet");
                newSheet = ViewSheet.Create(doc, titleBlockID);
                if (freeSheetNumber is not null)
                {
                    newSheet.SheetNumber = freeSheetNumber;
                }

                newSheet.Name = sheet.Name;
                t.Commit();
            }

            //  we dont give it views currently, so this only creates a tracker to track it.
            newSheetTracker = CreateSheetTrackers(new List<ViewSheet> { newSheet }, zonesAndZoneSettings).First();

            return newSheetTracker;
        }

        /// <summary>
        /// Writes the view name, with its unique suffix removed by RemoveUniqueViewName, into the
        /// title-on-sheet parameter. This happens only for view types that show such a title and
        /// only when the name actually changes. Every failure is swallowed by the outer catch, so a
        /// title problem never stops placement.
        /// </summary>
        private void UpdateTitleOnSheet(Document doc, View view)
        {
            try
            {
                if (view is ViewSchedule)
                {
                    return;
                }

                if (view.ViewType == ViewType.Legend
                    || view.ViewType == ViewType.DraftingView
                    || view.ViewType == ViewType.Report
                    || view.ViewType == ViewType.ProjectBrowser
                    || view.ViewType == ViewType.Detail
                    || view.ViewType == ViewType.Undefined)
                {
                    return;
                }

                Parameter viewTitleParameter = view.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION);
                if (viewTitleParameter is null)
                {
                    return;
                }

                var parsedName = ViewUtil.RemoveUniqueViewName(view.Name);
                if (parsedName == view.Name)
                {
                    return; //View name doesn't contain UniqueViewName. No need to update the title for this view.
                }

                using (Transaction trans = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
                {
                    try
                    {
                        trans.Start("Update Title On Sheet");
                        viewTitleParameter.Set(parsedName);
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        if (trans.HasStarted())
                        {
                            trans.RollBack();
                        }

                        throw new GlyphException("Update Title OnSheet Failed", ex);
                    }
                }
            }
            catch { }

            return;
        }

        /// <summary>
        /// Schedules are placed as schedule sheet instances and all other views as viewports at the
        /// given point. A viewport gets the tracker's viewport type when one is given. Any
        /// exception is wrapped in a GlyphException, which the placement loop records as a failed
        /// view. Returns true once the element has been created.
        /// </summary>
        bool PlaceView(Document doc, ViewTracker view, ElementId sheetId, XYZ placementPoint, ElementId viewportTypeId)
        {
            bool placed = false;
            using (Transaction trans = TransactionUtilities.SetFailureHandling(new Transaction(doc)))
            {
                try
                {
                    var element = doc.GetElement(view.RevitId);
                    if (element is ViewSchedule)
                    {
                        trans.Start("Place View on Sheet");
                        var newScheduleSheetInstance = ScheduleSheetInstance.Create(doc, sheetId, view.RevitId, placementPoint);
                        trans.Commit();

                        if (newScheduleSheetInstance is not null)
                        {
                            placed = true;
                        }
                    }
                    else
                    {
                        trans.Start("Place View on Sheet");
                        var newViewport = Viewport.Create(doc, sheetId, view.RevitId, placementPoint);
                        if (viewportTypeId != null)
                        {
                            newViewport.ChangeTypeId(viewportTypeId);
                        }
                        if (newViewport is not null)
                        {
                            placed = true;
                        }

                        trans.Commit();
                    }
                }
                catch (Exception ex)
                {
                    throw new GlyphException("Could not place view on sheet", ex);
                }
                return placed;
            }
        }
        #endregion
        #endregion
    }
}
