/*
 * Executes the create-views-by-room command. Execute resolves the inputs to bound rooms and,
 * inside one transaction group, calls CreateRoomViews once per room and enabled setting. Each call
 * opens small transactions of its own. CreateRoomViews picks a view family type and either reuses
 * existing views or builds a unique name. It then makes plans, callouts, 3D views or schedules
 * directly, or hands off to CreateRoomElevations, which places markers, crops the elevations and
 * orders them by direction. A floor plan found or made for a room is passed on through a ref
 * argument so later elevation settings reuse it. The list of view names is shared and grown across
 * all calls, so every new name is unique.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Common.Enums.Revit;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Views;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.LanguageConverter;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Glyph.Revit.Commands.General.ParameterSetter;
using RalveZo.Glyph.Revit.Commands.Views.Helpers;
using RalveZo.Revit.Rooms;
using RalveZo.Revit.Views;
using ViewType = RalveZo.Glyph.Model.Enums.ViewType;

namespace RalveZo.Glyph.Revit.Commands.Views
{
    public partial class CreateViewsByRoomCommand
    {
        /// <summary>
        /// SideName indexes these as 0 north, 1 west, 2 south and 3 east.
        /// </summary>
        private static readonly string[] ElevationSides = { "North", "West", "South", "East" };

        /// <summary>
        /// Makes the views each enabled setting asks for, for every placed room among the inputs: plans or callouts
        /// cropped to the room, elevations round it, a 3D view boxed to it, and a room schedule.
        /// </summary>
        public override List<GlyphElementUnit> Execute(IGlyphTaskSettings taskSettings, List<GlyphElementUnit> glyphElementUnits, Action<int> updateProgressBar)
        {
            var doc = RevitState.Document;
            if (!(taskSettings is ViewCreationSettings settings))
            {
                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = "The task settings are not view creation settings." });
                throw new GlyphException(Status.Failed, "The task settings are not view creation settings.");
            }

            // Inputs that are not rooms, or rooms that RoomUtil.IsBound rejects, are dropped
            // without a log entry. Ids repeated across units collapse into one.
            var rooms = (glyphElementUnits ?? new List<GlyphElementUnit>()).SelectMany(u => u.InputUniqueIds).Distinct()
                .Select(id => doc.GetElement(id)).OfType<Room>().Where(RoomUtil.IsBound).ToList();
            if (!rooms.Any())
            {
                GlyphLogger.Log(new TaskLog { Status = Status.SuccessSeeNotes, Notes = "No placed rooms were selected." });
                throw new GlyphException(Status.SuccessSeeNotes, "No placed rooms were selected.");
            }

            var enabled = settings.AllViewCreationSettings.Where(s => s.MakeView).ToList();
            var existingViewNames = new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().Select(v => v.Name).ToList();
            var results = new List<GlyphElementUnit>();
            updateProgressBar?.Invoke(0);

            // The group gathers every transaction opened below, and Assimilate merges them into a
            // single undo step.
            using (var group = new TransactionGroup(doc, "Create Views by Room"))
            {
                group.Start();
                for (var i = 0; i < rooms.Count; i++)
                {
                    var room = rooms[i];
                    var views = new List<View>();
                    ViewPlan roomPlan = null;
                    // Elevation settings get key 1 and the others key 0, so elevations run last. A
                    // plan setting for the same room has then already set roomPlan, and the
                    // elevations are hosted in that plan. OrderBy is stable, so the other settings
                    // keep their order.
                    foreach (var setting in enabled.OrderBy(s => s.ViewType == ViewType.Elevation ? 1 : 0))
                    {
                        // A failing setting is logged against the room and the remaining settings
                        // still run. Views it made before failing are not added to the room's
                        // output.
                        try
                        {
                            var created = CreateRoomViews(doc, room, setting, ref roomPlan, existingViewNames);
                            foreach (var view in created)
                                SetParameters(view, setting.ParameterSetter, room);
                            views.AddRange(created);
                        }
                        catch (Exception e)
                        {
                            GlyphLogger.Log(new TaskLog { ElementId = room.Id.ToString(), ElementName = room.Name, Status = Status.Failed, Notes = e.Message });
                        }
                    }

                    results.Add(new GlyphElementUnit { InputUniqueIds = new List<string> { room.UniqueId }, OutputUniqueIds = views.Select(v => v.UniqueId).ToList() });
                    // With 4 rooms, progress reads 25, 50, 75 and 100.
                    updateProgressBar?.Invoke((i + 1) * 100 / rooms.Count);
                }
                group.Assimilate();
            }

            return results;
        }

        private List<View> CreateRoomViews(Document doc, Room room, ViewCreationSetting setting, ref ViewPlan roomPlan, List<string> existingViewNames)
        {
            var viewFamilyType = GetViewFamilyType(doc, setting);
            if (viewFamilyType == null)
            {
                Log(room, ElementAction.CreatePlanView, Status.Failed, $"No view family type makes {setting.ViewType.ViewTypeToRevitViewFamilyName().ToLower()}s.");
                return new List<View>();
            }

            // Without a naming scheme the candidate is "number - name": room 101 named Kitchen
            // gives "101 - Kitchen".
            var candidate = setting.ViewNaming?.GetSettingString(room) ?? $"{room.Number} - {room.Name}";
            if (setting.AvoidDuplicateViews)
            {
                // Templates never count as existing views. Elevations also match by prefix, since
                // each is named the candidate, " - " and a side, so "101 - Kitchen - North" counts
                // for "101 - Kitchen".
                var existing = new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>()
                    .Where(v => !v.IsTemplate && (v.Name == candidate || setting.ViewType == ViewType.Elevation && v.Name.StartsWith(candidate + " - "))).ToList();
                if (existing.Any())
                {
                    Log(room, ElementAction.CreatePlanView, Status.SuccessSeeNotes, $"'{candidate}' exists already and was not made again.");
                    // Existing views become the room's output, so Execute sets their parameters as
                    // well.
                    return existing;
                }
            }

            // The name is reserved in the shared list here, even for elevations, whose views take
            // this name followed by a side.
            var name = UniqueName(candidate, existingViewNames, room);
            var template = doc.GetElement(setting.ViewTemplate ?? string.Empty) as View;
            var created = new List<View>();

            if (setting.ViewType == ViewType.Elevation)
            {
                // A plan set earlier for this room, by a plan setting or by a previous elevation
                // setting, is reused. Otherwise a floor plan on the room's level is found or made.
                roomPlan = roomPlan ?? FindOrCreatePlanOnLevel(doc, room);
                var elevations = CreateRoomElevations(doc, room, roomPlan, setting, viewFamilyType.Id);
                // CreateRoomElevations commits its own transactions, so naming and templates need
                // a new one.
                using (var t = new Transaction(doc).SetFailureHandling())
                {
                    t.Start("Name Room Elevations");
                    foreach (var elevation in elevations)
                    {
                        // Each elevation gets the side it looks at, as in "101 - Kitchen - North",
                        // and the result goes through UniqueName again.
                        elevation.Name = UniqueName($"{name} - {SideName(elevation)}", existingViewNames, room);
                        Finish(elevation, template);
                        created.Add(elevation);
                    }
                    t.Commit();
                }
                Log(room, ElementAction.CreateElevationView, Status.Success, null);
                return created;
            }

            // Creation, naming and template share this transaction. A throw before Commit disposes
            // it uncommitted, and Revit rolls the new view back.
            using (var t = new Transaction(doc).SetFailureHandling())
            {
                t.Start("Create Room View");
                View view;
                switch (setting.ViewType)
                {
                    case ViewType.Plan:
                    case ViewType.ReflectedCeilingPlan:
                    case ViewType.StructuralPlan:
                    case ViewType.AreaPlan:
                        var parent = doc.GetElement(setting.ParentViewIdSelected ?? string.Empty) as View;
                        // A callout is made only when the setting asks for one and the parent view
                        // resolves; otherwise a plain room plan is made.
                        view = setting.CreationModeSelected == ViewCreationMode.Callout && parent != null
                            ? ViewCreation.CreateRoomPlanAsCallout(doc, room, parent, viewFamilyType.Id, setting.ViewCropOffset)
                            : ViewCreation.CreateRoomPlan(doc, room, viewFamilyType.Id, setting.ViewCropOffset, false);
                        // HasSideOffsets counts a side as given when its offset is zero or more.
                        // When one is given, the crop made from the single offset is replaced by a
                        // shape built from the four offsets in clockwise order.
                        if (HasSideOffsets(setting))
                            view.GetCropRegionShapeManager().SetCropShape(ElementRefined.MakePlanCrop(room, setting.GetCropOffsetTupleClockWise()));
                        // Only a floor plan, not a ceiling, structural or area plan, is kept as
                        // roomPlan for later elevation settings.
                        if (setting.ViewType == ViewType.Plan && view is ViewPlan plan) roomPlan = plan;
                        Log(room, setting.ViewType == ViewType.ReflectedCeilingPlan ? ElementAction.CreateRCPView : ElementAction.CreatePlanView, Status.Success, null);
                        break;
                    case ViewType.ThreeD:
                        view = ViewCreation.CreateRoom3DView(room, viewFamilyType.Id, setting.ViewCropOffset);
                        // The section box from creation is replaced by the room box grown by the
                        // side offsets.
                        if (HasSideOffsets(setting)) ((View3D)view).SetSectionBox(BoxWithSideOffsets(room, setting));
                        Log(room, ElementAction.Create3DView, Status.Success, null);
                        break;
                    case ViewType.Schedule:
                        var scheduleTemplate = doc.GetElement(setting.RevitScheduleTemplateSelectedUniqueId ?? string.Empty) as ViewSchedule;
                        // A chosen schedule template is duplicated, so each room gets its own
                        // copy; without one, a new room schedule is created.
                        var schedule = scheduleTemplate != null
                            ? doc.GetElement(scheduleTemplate.Duplicate(ViewDuplicateOption.Duplicate)) as ViewSchedule
                            : ViewSchedule.CreateSchedule(doc, new ElementId(BuiltInCategory.OST_Rooms));
                        SetScheduleFilters(schedule, setting.RoomScheduleFilters, room);
                        view = schedule;
                        break;
                    // For any other view type the transaction is rolled back before returning, so
                    // nothing is committed and the list comes back empty.
                    default:
                        t.RollBack();
                        Log(room, ElementAction.CreatePlanView, Status.SuccessSeeNotes, $"Rooms do not make {setting.ViewType} views.");
                        return created;
                }

                view.Name = name;
                Finish(view, template);
                t.Commit();
                created.Add(view);
            }
            return created;
        }

        /// <summary>
        /// The room's elevations, in the order the setting's direction gives from the north one: from one marker in the room
        /// holding all four, or from a marker for each (ElevationMarkerOption). Each is cropped to the room, its offsets and the setting's height;
        /// the side offsets, where the setting gives them, move the crop's top and bottom and its left and right.
        /// </summary>
        private List<ViewSection> CreateRoomElevations(Document doc, Room room, ViewPlan roomPlan, ViewCreationSetting setting, ElementId viewFamilyTypeId)
        {
            var roomLoop = RoomUtil.GetRoomOuterBoundary(room);
            var modelElement = new ModelElement(room);
            List<ViewSection> elevations;
            if (setting.ElevationMarkerOption == ElevationMarkerOption.SingleMarkerMultipleElevations)
            {
                // The elevations are read from the out list, and the first one is used below to
                // find their marker.
                ViewCreation.CreateRoomElevationsCardinal(roomPlan, room, 0, setting.RoomElevationHeight, viewFamilyTypeId, out var cardinal);
                elevations = cardinal.ToList();
                // The marker is the one whose slot 0 holds the first elevation. It is rotated in
                // its own transaction before the crops are fitted to the room.
                var marker = new FilteredElementCollector(doc).OfClass(typeof(ElevationMarker)).Cast<ElevationMarker>().First(m => m.GetViewId(0) == elevations[0].Id);
                using (var t = new Transaction(doc).SetFailureHandling())
                {
                    t.Start("Rotate Elevation Marker");
                    RotateElevationMarket(doc, marker, ((LocationPoint)marker.Location).Point, roomLoop);
                    t.Commit();
                }
                // Only the first loop of boundary segments is passed on for the crop.
                var boundary = room.GetBoundarySegments(new SpatialElementBoundaryOptions()).First().ToList();
                AdjustCropBoxToMatchRoomBoundaries(modelElement, roomLoop, elevations.Cast<View>().ToList(), boundary, new Transaction(doc), setting.GetCropOffsetTupleClockWise());
            }
            else
            {
                using (var t = new Transaction(doc).SetFailureHandling())
                {
                    t.Start("Create Elevation Markers");
                    // The marker stands at the mean of the loop's start points, at the level's
                    // elevation. A 10 by 6 rectangle starting at the origin gives (5, 3).
                    var corners = roomLoop.Select(c => c.GetEndPoint(0)).ToList();
                    var centre = new XYZ(corners.Average(p => p.X), corners.Average(p => p.Y), room.Level.Elevation);
                    var marker = ElevationMarker.CreateElevationMarker(doc, viewFamilyTypeId, centre, 48);
                    var north = marker.CreateElevation(doc, roomPlan.Id, 1);
                    RotateElevationMarket(doc, marker, centre, roomLoop);
                    // One elevation is made at once and put first. The marker's view count decides
                    // which helper adds the remaining ones, and their null entries are dropped.
                    elevations = marker.MaximumViewCount > 1
                        ? CreateElevationsWithMultipleElevationMarkersAndMultipleElevationsAllowed(doc, roomPlan, marker, north, setting.ElevationMarkerOffset, setting.DirectionSelected)
                        : CreateElevationsWithMultipleElevationMarkersAndSingleElevationsAllowed(doc, roomPlan, marker, north, setting.ElevationMarkerOffset, setting.DirectionSelected, roomLoop);
                    elevations = elevations.Where(e => e != null).Prepend(north).ToList();
                    foreach (var elevation in elevations)
                    {
                        AdjustCropBoxToMatchRoomCurveLoop(elevation.Origin, elevation, roomLoop);
                        // With side offsets, the sideways offset here is 0, because the offsets
                        // are added in the crop step below.
                        AdjustElevationCropBoundaryLeftAndRightOnly(elevation, room, HasSideOffsets(setting) ? 0 : setting.ViewCropOffset);
                    }
                    t.Commit();
                }
                // The height crop runs after the transaction above has committed, once every
                // elevation is cropped across the room.
                foreach (var elevation in elevations)
                    CropToRoomHeight(elevation, room, setting.RoomElevationHeight);
            }

            if (HasSideOffsets(setting))
            {
                // the top and bottom offsets (north and south) raise the crop's top and lower its bottom; with a marker for each
                // elevation the right and left offsets (east and west) widen it, as the single marker's crop to the room does
                var (top, right, bottom, left) = setting.GetCropOffsetTupleClockWise();
                if (setting.ElevationMarkerOption == ElevationMarkerOption.SingleMarkerMultipleElevations) right = left = 0;
                using (var t = new Transaction(doc).SetFailureHandling())
                {
                    t.Start("Crop Elevations Above And Below");
                    foreach (var elevation in elevations)
                    {
                        var box = elevation.CropBox;
                        // In crop-box coordinates X runs across the view and Y up it. So top 1 and
                        // right 0.5 move Max by (0.5, 1, 0), and bottom and left move Min the
                        // other way.
                        box.Max += XYZ.BasisY * top + XYZ.BasisX * right;
                        box.Min -= XYZ.BasisY * bottom + XYZ.BasisX * left;
                        elevation.CropBox = box;
                    }
                    t.Commit();
                }
            }

            var sign = setting.DirectionSelected == ElevationDirection.Clockwise ? -1 : 1;
            // The key is the look direction's angle from north, turned by the sign and folded into
            // 0 to 2π; the second modulo fixes the negative results of C#'s %. Counterclockwise
            // gives north 0, west π/2, south π and east 3π/2. Clockwise gives north 0, east π/2,
            // south π and west 3π/2.
            return elevations.OrderBy(e => ((sign * (Math.Atan2(-e.ViewDirection.Y, -e.ViewDirection.X) - Math.PI / 2)) % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI)).ToList();
        }

        /// <summary>The setting gives an offset for one side or more (north, east, south, west), over its single crop offset.</summary>
        private static bool HasSideOffsets(ViewCreationSetting setting) =>
            new[] { setting.ViewCropOffsetNorth, setting.ViewCropOffsetEast, setting.ViewCropOffsetSouth, setting.ViewCropOffsetWest }.Any(o => o >= 0);

        /// <summary>The room's box, past each side by its offset, and above and below by the single offset.</summary>
        private static BoundingBoxXYZ BoxWithSideOffsets(Room room, ViewCreationSetting setting)
        {
            // get_BoundingBox with a null view gives the room's model box.
            var box = room.get_BoundingBox(null);
            var (north, east, south, west) = setting.GetCropOffsetTupleClockWise();
            // With an identity transform, north 1, east 2 and a single offset of 0.5, a Max of
            // (10,6,3) becomes (12,7,3.5).
            box.Max = box.Max + box.Transform.BasisY * north + box.Transform.BasisX * east + box.Transform.BasisZ * setting.ViewCropOffset;
            box.Min = box.Min - box.Transform.BasisY * south - box.Transform.BasisX * west - box.Transform.BasisZ * setting.ViewCropOffset;
            return box;
        }

        private static void CropToRoomHeight(ViewSection elevation, Room room, RoomElevationHeight height)
        {
            // Any height option other than these two crops to the room's own height.
            if (height == RoomElevationHeight.TopOfWall) ViewCropUtil.AdjustElevationCropBoundaryToTopOfWall(elevation, room);
            else if (height == RoomElevationHeight.BottomOfFloorOrRoof) ViewCropUtil.AdjustElevationCropBoundaryToFloorRoofAbove(elevation, room);
            else ViewCropUtil.AdjustElevationCropBoundaryToRoomHeight(elevation, room);
        }

        /// <summary>The side of the room the elevation looks at.</summary>
        private static string SideName(View elevation)
        {
            var look = elevation.ViewDirection.Negate();
            // ViewDirection points back at the viewer, so its negation is the look. A look of
            // (0,1) gives North and (-1,0) gives West. Diagonals with equal parts count as north
            // or south.
            return Math.Abs(look.Y) >= Math.Abs(look.X) ? ElevationSides[look.Y > 0 ? 0 : 2] : ElevationSides[look.X < 0 ? 1 : 3];
        }

        /// <summary>
        /// Sets the schedule's filter on each field the task's filters name: to the room's own value where the filter takes the room's
        /// values, else to the value given; a field with no filter yet gets an equal-to filter.
        /// </summary>
        private static void SetScheduleFilters(ViewSchedule schedule, List<RoomScheduleFilter> filters, Room room)
        {
            var definition = schedule.Definition;
            foreach (var filter in filters ?? new List<RoomScheduleFilter>())
            {
                var field = ViewUtil.GetScheduleFields(definition).FirstOrDefault(f => f.GetName() == filter.ParameterFilterSelectedName);
                if (field == null) continue;
                // The prefix made from the localized room word and ": " is removed to get the room
                // parameter's name.
                var parameterName = filter.ParameterFilterSelectedName.Replace(LanguageConverter.RoomString() + ": ", string.Empty);
                var roomParameter = room.LookupParameter(parameterName);
                // The room's display string is preferred over its raw string, and a value still
                // null becomes an empty string below.
                var value = filter.RoomValuesChecked ? roomParameter?.AsValueString() ?? roomParameter?.AsString() : filter.Value;
                // Filters are matched by field id, and only the first filter on the field is
                // changed.
                var index = definition.GetFilters().ToList().FindIndex(f => f.FieldId.IntegerValue == field.FieldId.IntegerValue);
                if (index < 0)
                    definition.AddFilter(new ScheduleFilter(field.FieldId, ScheduleFilterType.Equal, value ?? string.Empty));
                else
                    ViewUtil.SetScheduleFilterValue(definition, index, definition.GetFilter(index), value ?? string.Empty);
            }
        }

        private static ViewFamilyType GetViewFamilyType(Document doc, ViewCreationSetting setting)
        {
            var familyName = setting.ViewType.ViewTypeToRevitViewFamilyName();
            // The setting's own view family type is used when it resolves; otherwise the first
            // type whose family name matches the view type is taken.
            return doc.GetElement(setting.ViewFamilyTypeId ?? string.Empty) as ViewFamilyType
                   ?? new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().FirstOrDefault(t => t.FamilyName == familyName);
        }

        private static ViewPlan FindOrCreatePlanOnLevel(Document doc, Room room)
        {
            // The first non-template floor plan on the room's level is taken.
            var plan = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                .FirstOrDefault(v => !v.IsTemplate && v.ViewType == Autodesk.Revit.DB.ViewType.FloorPlan && v.GenLevel?.Id == room.LevelId);
            if (plan != null) return plan;
            var floorPlanType = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().First(t => t.ViewFamily == ViewFamily.FloorPlan);
            using (var t = new Transaction(doc).SetFailureHandling())
            {
                t.Start("Create Plan for Room Elevations");
                plan = ViewPlan.Create(doc, floorPlanType.Id, room.LevelId);
                t.Commit();
            }
            return plan;
        }

        private static string UniqueName(string candidate, List<string> existingViewNames, Room room)
        {
            // Names are logged only when prohibited characters were removed. Each returned name is
            // added to the shared list, so later names avoid it.
            var name = ViewUtil.GetUniqueViewName(candidate, existingViewNames, out var hadProhibitedCharacters);
            if (hadProhibitedCharacters)
                Log(room, ElementAction.NameChanged, Status.SuccessSeeNotes, $"View name '{candidate}' contained prohibited characters which were removed. New name: '{name}'");
            existingViewNames.Add(name);
            return name;
        }

        private static void Finish(View view, View template)
        {
            // The view is changed directly, so callers must hold an open transaction. A view that
            // is not marked as a template is ignored.
            if (template != null && template.IsTemplate) view.ViewTemplateId = template.Id;
            AdjustViewAnnotationCrop(view, 0d);
        }

        private static void SetParameters(View view, GlyphFilterSet parameterSetter, Room room)
        {
            // A transaction of its own is opened, so callers must not have one open; Execute calls
            // this under the transaction group only.
            if (parameterSetter == null || !parameterSetter.Filters.Any()) return;
            using (var t = new Transaction(view.Document).SetFailureHandling())
            {
                t.Start("Set Parameters");
                foreach (var filter in parameterSetter.Filters)
                {
                    var success = ParameterSetterUtil.SetParameter(view, filter.ParameterName, filter.Input, out var notes);
                    Log(room, ElementAction.SetParameter, success ? Status.Success : Status.Failed, notes);
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Crops the elevation across the room: sideways to the room boundary as the elevation sees it, and deep enough to
        /// reach from the marker point to the far side of the room.
        /// </summary>
        private static void AdjustCropBoxToMatchRoomCurveLoop(XYZ markerPoint, ViewSection elevation, CurveLoop roomLoop)
        {
            if (elevation == null || roomLoop == null) return;
            var crop = elevation.CropBox;
            // The room's points are taken into crop coordinates, where X runs across the view, Y
            // up it and Z toward the viewer.
            var inverse = crop.Transform.Inverse;
            var local = roomLoop.SelectMany(c => c.Tessellate()).Select(inverse.OfPoint).ToList();
            var markerDepth = inverse.OfPoint(markerPoint).Z;
            elevation.CropBoxActive = true;
            // Height is kept, width spans the room, and depth runs from the marker to the farthest
            // room point. Room points from x -3 to 5 and depth -8 to 0.5, with the marker at depth
            // 0, give X from -3 to 5 and depth from -8 to 0.
            elevation.CropBox = new BoundingBoxXYZ
            {
                Min = new XYZ(local.Min(p => p.X), crop.Min.Y, Math.Min(local.Min(p => p.Z), markerDepth)),
                Max = new XYZ(local.Max(p => p.X), crop.Max.Y, markerDepth),
                Transform = crop.Transform
            };
        }

        /// <summary>
        /// Every entry carries the room's id and name, whatever view it concerns.
        /// </summary>
        private static void Log(Room room, ElementAction action, Status status, string notes) =>
            GlyphLogger.Log(new TaskLog { ElementId = room.Id.ToString(), ElementName = room.Name, ElementAction = action, Status = status, Notes = notes });
    }
}
