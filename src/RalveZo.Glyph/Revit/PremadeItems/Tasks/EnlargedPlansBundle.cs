/*
 * Defines a premade bundle that chains four tasks: creating room views, dimensioning them,
 * creating sheets by room and placing the views on those sheets. Each factory builds a task with
 * its default settings, adjusts them where needed and sets its element selection. Every task but
 * the first takes its elements from the task before, so their positions in the constructor's list
 * matter. Two factories return null when a task's settings are not of the expected type, and that
 * null goes into the task list as it is.
 */
using RalveZo.Common.Utils;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Settings.SheetSchema;
using RalveZo.Glyph.Model.Settings.SheetSchema.Helper;
using RalveZo.Glyph.Model.Task;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RalveZo.Glyph.Revit.PremadeItems
{
    public class EnlargedPlansBundle : GlyphBundle
    {
        #region Constructors

        public EnlargedPlansBundle()
        {
            Name = "Enlarged Plans Bundle";
            Description = "Creates enlarged plans and elevations of rooms, annotate the newly created views, creates sheets and place those views on sheets.";
            Tasks = new List<GlyphTask>
            {
                CreateViewsByRoomBundleTaskCreation(),
                CreateDimensionViewsByCategoryBundleTaskCreation(),
                CreateSheetsByRoomBundleTaskCreation(),
                PlaceViewsByRoomBundleTaskCreation()
            };
            IconPath = ResourceHelper.GetLocationUri("Resources/BundleIcon_48px.png", Assembly.GetCallingAssembly()).AbsoluteUri;
        }

        #endregion

        #region Private Methods

        private static CreateViewsByRoomsTask CreateViewsByRoomBundleTaskCreation()
        {
            var task = new CreateViewsByRoomsTask();

            // A task whose settings are not view creation settings gets no adjustments, and the
            // method yields null instead of the task.
            if (!(task.Settings is Model.CommandSettings.Views.ViewCreationSettings viewCreationSettings))
                return null;

            // FirstOrDefault adjusts only the first plan entry; when none exists this step is
            // skipped and the defaults stay.
            var plansViewSetting = viewCreationSettings.AllViewCreationSettings.FirstOrDefault(s => s.ViewType == ViewType.Plan);
            if (plansViewSetting != null)
            {
                plansViewSetting.MakeView = true;
                // Plans are made as callouts, while elevations below are only switched on and keep
                // their default creation mode.
                plansViewSetting.CreationModeSelected = Model.Enums.ViewCreationMode.Callout;
            }

            var elevationViewSetting = viewCreationSettings.AllViewCreationSettings.FirstOrDefault(s => s.ViewType == ViewType.Elevation);
            if (elevationViewSetting != null)
            {
                elevationViewSetting.MakeView = true;
            }

            task.ElementSelectionOptions = new List<ElementSelectionOption>
            {
                ElementSelectionOption.ExistingElements
            };
            return task;
        }

        private static DimensionViewsByCategoryTask CreateDimensionViewsByCategoryBundleTaskCreation()
        {
            return new DimensionViewsByCategoryTask()
            {
                ElementSelectionOptions = new List<ElementSelectionOption>
                {
                    ElementSelectionOption.ElementsPreviousTask
                }
            };
        }

        private static TagViewsByCategoryTaskTask CreateTagViewsByCategoryBundleTaskCreation()
        {
            return new TagViewsByCategoryTaskTask()
            {
                ElementSelectionOptions = new List<ElementSelectionOption>
                {
                    ElementSelectionOption.ElementsPreviousTask
                }
            };
        }

        private static CreateSheetsByRoomTask CreateSheetsByRoomBundleTaskCreation()
        {
            return new CreateSheetsByRoomTask()
            {
                ElementSelectionOptions = new List<ElementSelectionOption>
                {
                    ElementSelectionOption.ElementsPreviousTask
                }
            };
        }

        /// <summary>
        /// Internal, unlike the other factories, so other code in the assembly can call this
        /// placement setup.
        /// </summary>
        internal static PlaceSheetsViewsBySheetTask PlaceViewsByRoomBundleTaskCreation()
        {
            var task = new PlaceSheetsViewsBySheetTask();
            // Same null result as the view factory when the settings are of another type.
            if (!(task.Settings is Model.CommandSettings.Sheets.SheetPackSettings sheetPackSettings))
                return null;

            sheetPackSettings.SheetPackItemSetting = SheetPackItemSetting.SingleItemPerSheet;
            sheetPackSettings.SheetPackOverflowSetting = SheetPackOverflowSetting.LeaveViewsOnSheet;

            // The grid data built from this two-column layout supplies the zones that get default
            // settings; the code below reads zones 0 and 1, so the layout must yield at least two
            // zones or the second lookup throws, with zone 0 holding plans and zone 1 elevations.
            var sheetPackLayout = SheetPackLayout.CreateColumnSheetPackLayout(2);
            var sheetPackGridData = new SheetPackGridData(sheetPackLayout, true);
            sheetPackLayout.ZonesAndSettings = SheetPackLayout.CreateDefaultZoneSettings(sheetPackGridData.Zones);
            var zoneSettingPlan = sheetPackLayout.ZonesAndSettings[0].Item2;
            zoneSettingPlan.ArrangeOrientation = Model.Enums.ZoneArrangeOrientation.Columns;
            // Both zones get a filter set with no filters and TrueForAll false, so no filter
            // conditions are set for either zone.
            var plansWithDetailLevelFilter = new Model.Models.GlyphFilterSet()
            {
                TrueForAll = false,
                Filters = new List<Model.Models.GlyphFilter>
                        {
                        }
            };
            // Replaces the first item setting of zone 0 with a tuple of item kind, view type,
            // empty text and filter set; zone 1 below gets the same shape for elevations.
            zoneSettingPlan.ZonePackItemSettings[0] = (ZoneViewItemType.Views, ViewType.Plan, string.Empty, plansWithDetailLevelFilter);
            var zoneSettingElevation = sheetPackLayout.ZonesAndSettings[1].Item2;
            zoneSettingElevation.ArrangeOrientation = Model.Enums.ZoneArrangeOrientation.Columns;
            var specialFilterSet = new Model.Models.GlyphFilterSet()
            {
                TrueForAll = false,
                Filters = new List<Model.Models.GlyphFilter>
                        {
                        }
            };
            zoneSettingElevation.ZonePackItemSettings[0] = (ZoneViewItemType.Views, ViewType.Elevation, "", specialFilterSet);
            // The one layout is both the only created layout and the selected one, so
            // SelectedSheetPackLayout is not null after this line.
            sheetPackSettings.AllSheetPackLayoutsCreated = new List<SheetPackLayout> { sheetPackLayout };
            sheetPackSettings.SelectedSheetPackLayout = sheetPackSettings.AllSheetPackLayoutsCreated.FirstOrDefault();

            task.ElementSelectionOptions = new List<ElementSelectionOption>
            {
                ElementSelectionOption.ElementsPreviousTask,
                ElementSelectionOption.ElementsPreviousTask
            };
            return task;
        }

        #endregion
    }
}
