/*
 * Holds one CreateViewUserSettingViewModel per stored view-creation entry and rebuilds a
 * ViewCreationSettings model from them. The constructor wraps every entry of
 * settings.AllViewCreationSettings and passes the shared TaskObject to each. GetCommandSettings
 * walks the same collection in order and converts each row: lengths go through the current
 * GlyphState unit, and selected elements become unique IDs. Parameter rows become GlyphFilters
 * tagged with the view category, and room schedule filters are added for schedule views only.
 * Assembly schedule groups are flattened by BuildAssemblyScheduleSet.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Views;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.UI.ViewModel.AssemblyScheduler;
using RalveZo.Glyph.UI.ViewModel.ParameterSetter;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.Revit.Views;
using RalveZo.Glyph.UI.ViewModel.ViewModels.Settings.NamingSettings;
using Parameter = RalveZo.Glyph.UI.ViewModel.Revit.ParameterViewModel;
using RalveZo.Glyph.Revit.Convert.UI;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Views
{
    public partial class TaskCreateViewSettingsViewModel : BaseCommandSettingViewModel
    {
        /// <summary>
        /// The collection keeps the stored order, and GetCommandSettings emits its settings in that
        /// same collection order.
        /// </summary>
        public TaskCreateViewSettingsViewModel(TaskObject taskObject, ViewCreationSettings settings)
        {
            ViewCreationSettings = new ObservableCollection<CreateViewUserSettingViewModel>();

            foreach (var setting in settings.AllViewCreationSettings)
            {

                CreateViewUserSettingViewModel createViewUserSetting = new CreateViewUserSettingViewModel(taskObject, setting);
                ViewCreationSettings.Add(createViewUserSetting);
            }
        }


        /// <summary>
        /// An empty collection yields an empty ViewCreationSettings, not null, unlike the sheet
        /// settings, which return null without a sheet number.
        /// </summary>
        protected override IGlyphTaskSettings GetCommandSettings()
        {
            ViewCreationSettings settings = new ViewCreationSettings();

            foreach (var viewCreationSetting in ViewCreationSettings)
            {
                NamingSchemeViewModel namingSchemeViewModel = viewCreationSetting.NamingScheme;

                GlyphFilterSet parameterSetter = new GlyphFilterSet()
                {
                    Filters =
                        viewCreationSetting.ParameterSetterViewModel.ParameterSets.Select(f => new GlyphFilter
                        {
                            CategoryId = f.Category,
                            ParameterName = f.CurrentParameter?.ParameterName,
                            Input = f.CurrentUserInput
                        }).ToList(),
                    Category = EnumToIntConverter.ViewCategoryEnum
                };

                List<RoomScheduleFilter> rmSchedFilters = new List<RoomScheduleFilter>();
                // Room schedule filters are gathered only when the view type is Schedule and a
                // filter set view-model exists. Every other case passes an empty list, never null.
                if (viewCreationSetting.ViewType.Equals(ViewType.Schedule) 
                    && viewCreationSetting.ScheduleFilterSetViewModel != null)
                {
                    var exs = viewCreationSetting.ScheduleFilterSetViewModel.ExistingScheduleFilters;

                    foreach (var ex in exs)
                    {
                        // Each existing filter row becomes a RoomScheduleFilter bound to the room
                        // category, with RoomValuesChecked passed as includeRoomsWOvalues. An
                        // unselected parameter leaves ParameterName null.
                        RoomScheduleFilter rmSchedFilter = new RoomScheduleFilter(
                            name:ex.ParameterFilterSelectedName, 
                            value: ex.Value, 
                            includeRoomsWOvalues: ex.RoomValuesChecked,
                            new GlyphFilter
                            {
                                CategoryId = EnumToIntConverter.RoomCategoryEnum,
                                ParameterName = ex.ParameterSelected?.ParameterName 
                            });
                        
                        rmSchedFilters.Add(rmSchedFilter);
                        
                    }   
                }
                // Null selections are handled in two ways. View family type, view template and
                // schedule fields become null, while the parent view becomes an empty string.
                // ViewCropOffset is fixed at -1, and the four directional offsets and the
                // elevation marker offset carry the user's values, each converted out of display
                // units. The assembly schedule set is built only when a group exists; otherwise it
                // stays null.
                ViewCreationSetting setting =
                    new ViewCreationSetting(viewCreationSetting.ViewType)
                    {
                        MakeView = viewCreationSetting.MakeView,
                        ViewFamilyTypeId = viewCreationSetting.ViewFamilyTypeSelected == null ? null : viewCreationSetting.ViewFamilyTypeSelected.UniqueId,
                        ViewTemplate = viewCreationSetting.ViewTemplateSelected == null ? null : viewCreationSetting.ViewTemplateSelected.UniqueId,
                        RoomElevationHeight = viewCreationSetting.SelectedRoomElevationHeight,
                        ElevationMarkerOption = viewCreationSetting.SelectedElevationMarkerOption,
                        ViewCropOffset = -1, 
                        ViewCropOffsetNorth = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit, viewCreationSetting.ViewCropOffsetNorth),
                        ViewCropOffsetEast = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit, viewCreationSetting.ViewCropOffsetEast),
                        ViewCropOffsetSouth = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit, viewCreationSetting.ViewCropOffsetSouth),
                        ViewCropOffsetWest = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit, viewCreationSetting.ViewCropOffsetWest),
                        ViewNaming = namingSchemeViewModel.GetScheme(),
                        CreationModeSelected = viewCreationSetting.CreationModeSelected,
                        ParentViewIdSelected = viewCreationSetting.ParentViewSelected == null ? "" : viewCreationSetting.ParentViewSelected.UniqueId,
                        DirectionSelected = viewCreationSetting.ElevationDirectionSelected,
                        RevitScheduleTemplateSelectedUniqueId = viewCreationSetting.RevitScheduleSelected == null ? null : viewCreationSetting.RevitScheduleSelected.UniqueId,
                        RevitScheduleTemplateSelectedName = viewCreationSetting.RevitScheduleSelected == null ? null : viewCreationSetting.RevitScheduleSelected.ElementName,
                        RoomScheduleFilters = rmSchedFilters,
                        ParameterSetter = parameterSetter,
                        IsOrientationEnabled = viewCreationSetting.IsOrientationEnabled,
                        SelectedViewOrientation = viewCreationSetting.SelectedViewOrientation,
                        ElevationMarkerOffset = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit, viewCreationSetting.ElevationMarkerOffset),
                        IsSortingOutputEnabled = viewCreationSetting.IsSortingOutputEnabled,
                        SelectedSortingParameterName = viewCreationSetting.SelectedSortingParameter?.ParameterName,
                        SelectedViewSortingOption = viewCreationSetting.SelectedViewSortingOption,
                        AvoidDuplicateViews = viewCreationSetting.AvoidDuplicateViews,
                        AssemblyScheduleSet = viewCreationSetting.AssemblyScheduleSettingGroup == null ? null : BuildAssemblyScheduleSet(viewCreationSetting.AssemblyScheduleSettingGroup)

                    };

                settings.AddSetting(setting);
            }

            return settings;
        }

        /// <summary>
        /// Copies every assembly schedule in the group, in order, into a new set, so an empty group
        /// yields an empty set. Only the category, the view template ID and the naming scheme are
        /// carried over. The view template ID is null when no template is selected.
        /// </summary>
        public GlyphAssemblyScheduleSet BuildAssemblyScheduleSet(AssemblySchedulerGroupViewModel assemblyScheduleSettingGroup)
        {
            GlyphAssemblyScheduleSet schedSet = new GlyphAssemblyScheduleSet();

            foreach (var assemblySchedViewModel in assemblyScheduleSettingGroup.AssemblySchedules)
            {
                schedSet.GlyphAssemblySchedules.Add(new GlyphAssemblySchedule()
                {

                    CategoryId = assemblySchedViewModel.CategoryId,
                    ViewTemplate = assemblySchedViewModel.ViewTemplateSelected == null 
                                    ? null : assemblySchedViewModel.ViewTemplateSelected.UniqueId,
                    ViewNaming = assemblySchedViewModel.NamingScheme.GetScheme(),
                });
            }
            
            return schedSet;
        }

        /// <summary>
        /// Returns the view's unique ID, or an empty string for a null view. This matches the
        /// empty-string convention used for ParentViewIdSelected.
        /// </summary>
        public string GetParentViewId(RevitViewViewModel revitView)
        {
            string id = "";
            if (revitView != null)
                id = revitView.UniqueId;

            return id;
        }
    }
}
