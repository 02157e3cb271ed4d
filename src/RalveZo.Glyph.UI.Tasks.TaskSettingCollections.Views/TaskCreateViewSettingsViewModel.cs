/*
 * Edits a ViewCreationSettings that holds several per-view settings. The constructor wraps each
 * stored setting in a CreateViewUserSettingViewModel, in the stored order. GetCommandSettings
 * walks those view models in the same order and builds one ViewCreationSetting from each. Each
 * setting carries parameter filters, room schedule filters for schedule views, unit-converted crop
 * offsets and a parent view id.
 */
using RalveZo.Glyph.Core.CommandSettings;
using RalveZo.Glyph.Core.CommandSettings.Views;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.Models;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.UI.ParameterSetter;
using RalveZo.Glyph.UI.RibbonTaskButtons;
using RalveZo.Glyph.UI.State;
using RalveZo.Glyph.UI.ViewModels.Revit.Views;
using System.Collections.ObjectModel;
using System.Linq;
using UnitUtil = RalveZo.Revit.UnitUtil;

namespace RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Views
{
    public class TaskCreateViewSettingsViewModel : BaseCommandSettingViewModel
    {
        /// <summary>
        /// Created inline and filled by the constructor. Its order is the order in which settings
        /// are saved back.
        /// </summary>
        public ObservableCollection<CreateViewUserSettingViewModel> ViewCreationSettings { get; }
            = new ObservableCollection<CreateViewUserSettingViewModel>();

        public TaskCreateViewSettingsViewModel(TaskObject taskObject, ViewCreationSettings settings)
        {
            foreach (var createSettings in settings.AllViewCreationSettings)
            {
                // Every child receives the same TaskObject as this view model.
                var viewModel = new CreateViewUserSettingViewModel(taskObject, createSettings);

                ViewCreationSettings.Add(viewModel);
            }
        }

        protected override IGlyphTaskSettings GetCommandSettings()
        {
            var createViewSettings = new ViewCreationSettings();

            foreach (var viewVm in ViewCreationSettings)
            {
                var namingSchemeVm = viewVm.NamingScheme;

                // One GlyphFilter per parameter set. ParameterName is null when a set has no
                // parameter chosen.
                var parameterFilterSet
                    = new GlyphFilterSet
                    {
                        Filters = viewVm.ParameterSetterViewModel.ParameterSets
                                        .Select(f => new GlyphFilter
                                        {
                                            CategoryId    = f.Category,
                                            ParameterName = f.CurrentParameter?.ParameterName,
                                            Input         = f.CurrentUserInput
                                        }).ToList()
                    };

                // Stays an empty list, not null, for views that are not schedules or have no
                // filter set.
                var scheduleFilters = new System.Collections.Generic.List<RalveZo.Glyph.Core.Settings.NamingScheme.RoomScheduleFilter>();

                if (viewVm.ViewType.Equals(ViewType.Schedule)
                    && viewVm.ScheduleFilterSetViewModel != null)
                {
                    foreach (var vm in viewVm.ScheduleFilterSetViewModel.ExistingScheduleFilters)
                    {
                        // Read-only filters are skipped, so only the user-editable ones are saved.
                        if (vm.IsReadOnly)
                        {
                            continue;
                        }
                        var existing = new RalveZo.Glyph.Core.Settings.NamingScheme.RoomScheduleFilter
                                       (
                                           vm.ParameterFilterSelectedName,
                                           vm.Value,
                                           vm.RoomValuesChecked
                                       );

                        scheduleFilters.Add(existing);
                    }
                }

                // While RibbonButtonSelectionWindow is open, the parent is the document's active
                // view and the user's choice is ignored. Otherwise GetParentViewId gives the
                // selected view's UniqueId, or "" when no view is selected.
                var idParent = RibbonButtonSelectionWindow.IsOpen ? RevitState.Document.ActiveView.UniqueId
                        : this.GetParentViewId(viewVm.ParentViewSelected);

                // Missing selections become null here. ViewCropOffset is converted back from
                // display units before it is stored.
                var singleSetting = new ViewCreationSetting(viewVm.ViewType)
                                    {
                                        MakeView = viewVm.MakeView,
                                        ViewFamilyTypeId = viewVm.ViewFamilyTypeSelected == null ? null
                                            : viewVm.ViewFamilyTypeSelected.UniqueId,
                                        ViewTemplate = viewVm.ViewTemplateSelected == null ? null
                                            : viewVm.ViewTemplateSelected.UniqueId,
                                        RoomElevationHeight   = viewVm.SelectedRoomElevationHeight,
                                        ElevationMarkerOption = viewVm.SelectedElevationMarkerOption,
                                        ViewCropOffset        =
                                            UnitUtil
                                                .GetCorrectUnitsBasedOnProjectUnits
                                                (
                                                    RevitState.DisplayUnitSystem,
                                                    viewVm.ViewCropOffset
                                                ),
                                        ViewNaming          = namingSchemeVm.GetScheme(),
                                        CreationModeSelected= viewVm.CreationModeSelected,
                                        ParentViewIdSelected= idParent,
                                        DirectionSelected   = viewVm.ElevationDirectionSelected,
                                        RevitScheduleTemplateSelectedUniqueId =
                                            viewVm.RevitScheduleSelected == null ? null
                                                : viewVm.RevitScheduleSelected.UniqueId,
                                        RoomScheduleFilters = scheduleFilters,
                                        ParameterSetter     = parameterFilterSet
                                    };

                createViewSettings.AddSetting(singleSetting);
            }

            return createViewSettings;
        }

        /// <summary>
        /// Returns the view's UniqueId, or an empty string when revitView is null.
        /// </summary>
        public string GetParentViewId(RevitViewViewModel revitView)
        {
            var parentViewId = "";

            if (revitView != null)
            {
                parentViewId = revitView.UniqueId;
            }

            return parentViewId;
        }
    }
}
