/*
 * Turns one saved ViewCreationSetting into an editable view model for a view task's page, and the
 * partial TaskCreateViewSettingsViewModel keeps one such entry per view type. The constructor
 * copies plain values and converts crop and marker offsets from project units to display units. It
 * resolves saved unique ids and names against the shared Revit state and the parameter setter.
 * Room schedule filters and the assembly schedule group are built only when the setting carries
 * them, so those properties can stay null.
 */
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Common.Enums.Revit;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.CommandSettings.Views;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.ViewModel.AssemblyScheduler;
using RalveZo.Glyph.UI.ViewModel.NamingSettings.Helper;
using RalveZo.Glyph.UI.ViewModel.ParameterSetter;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.State;
using RalveZo.Glyph.UI.ViewModel.ViewModels.Settings.NamingSettings;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Views
{
    public partial class TaskCreateViewSettingsViewModel
    {
        /// <summary>One entry per view type the task can make.</summary>
        public ObservableCollection<CreateViewUserSettingViewModel> ViewCreationSettings { get; set; }
    }

    /// <summary>
    /// How a view task makes one type of view: whether to make it, its type, template, crop, naming and parameters.
    /// Offsets are in display units here and in project units in the setting.
    /// </summary>
    public class CreateViewUserSettingViewModel : BaseViewModel
    {
        /// <summary>
        /// Takes the Revit state and the project unit once up front, and every lookup and offset
        /// conversion below uses them.
        /// </summary>
        public CreateViewUserSettingViewModel(TaskObject taskObject, ViewCreationSetting setting)
        {
            var state = RevitStateViewModel.Instance;
            var unit = GlyphState.Instance.RevitGlyphUnit;
            ViewType = setting.ViewType;
            MakeView = setting.MakeView;
            // If the saved family type id is not found, this picks the first family type whose
            // name begins with this view type's Revit family name followed by a colon. It is null
            // when neither matches. ViewType must already be set, which is why it is assigned
            // above.
            ViewFamilyTypeSelected = state.ViewFamilyTypes.FirstOrDefault(x => x.UniqueId.Equals(setting.ViewFamilyTypeId))
                                     ?? state.ViewFamilyTypes.FirstOrDefault(x => x.ElementName.StartsWith($"{ViewType.ViewTypeToRevitViewFamilyName()}:"));
            // A missing template id falls back to the first template, unlike the parent view and
            // schedule below, which stay null when their ids are not found.
            ViewTemplateSelected = state.ViewTemplates.FirstOrDefault(x => x.UniqueId.Equals(setting.ViewTemplate)) ?? state.ViewTemplates.FirstOrDefault();
            ParentViewSelected = state.Views.FirstOrDefault(x => x.UniqueId.Equals(setting.ParentViewIdSelected));
            RevitScheduleSelected = state.Schedules.FirstOrDefault(x => x.UniqueId.Equals(setting.RevitScheduleTemplateSelectedUniqueId));
            NamingScheme = new NamingSchemeViewModel(setting.ViewNaming);
            CreationModeSelected = setting.CreationModeSelected;
            ElevationDirectionSelected = setting.DirectionSelected;
            SelectedRoomElevationHeight = setting.RoomElevationHeight;
            SelectedElevationMarkerOption = setting.ElevationMarkerOption;
            // Each offset goes through the same conversion back to display units with the unit
            // read above, while the setting keeps them in project units.
            ViewCropOffsetNorth = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(unit, setting.ViewCropOffsetNorth);
            ViewCropOffsetEast = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(unit, setting.ViewCropOffsetEast);
            ViewCropOffsetSouth = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(unit, setting.ViewCropOffsetSouth);
            ViewCropOffsetWest = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(unit, setting.ViewCropOffsetWest);
            ElevationMarkerOffset = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(unit, setting.ElevationMarkerOffset);
            IsOrientationEnabled = setting.IsOrientationEnabled;
            SelectedViewOrientation = setting.SelectedViewOrientation;
            IsSortingOutputEnabled = setting.IsSortingOutputEnabled;
            SelectedViewSortingOption = setting.SelectedViewSortingOption;
            AvoidDuplicateViews = setting.AvoidDuplicateViews;

            // The parameter setter must exist and hold the saved sets before the sorting parameter
            // can be looked up by name among its filterable parameters. A name with no match
            // leaves SelectedSortingParameter null.
            ParameterSetterViewModel = new ParameterSetterViewModel(EnumToIntConverter.ViewCategoryEnum);
            ParameterSetterViewModel.AddParameterSets(setting.ParameterSetter);
            SelectedSortingParameter = ParameterSetterViewModel.SelectableParametersForFiltering
                .FirstOrDefault(x => x.ParameterName.Equals(setting.SelectedSortingParameterName));

            // Only a room task's schedule view with saved filters gets a filter set; otherwise
            // ScheduleFilterSetViewModel stays null. Each filter's parameter is matched by name
            // among the room category's parameters, and a filter without a stored Filter matches
            // none.
            if (taskObject == TaskObject.Room && ViewType == ViewType.Schedule && setting.RoomScheduleFilters != null)
            {
                ScheduleFilterSetViewModel = new ScheduleFilterSetViewModel();
                foreach (var filter in setting.RoomScheduleFilters)
                    ScheduleFilterSetViewModel.ExistingScheduleFilters.Add(new ScheduleFilterViewModel
                    {
                        ParameterFilterSelectedName = filter.ParameterFilterSelectedName,
                        Value = filter.Value,
                        RoomValuesChecked = filter.RoomValuesChecked,
                        ParameterSelected = ParameterHelper.GetParametersFromCategory(EnumToIntConverter.RoomCategoryEnum)
                            .FirstOrDefault(x => x.ParameterName.Equals(filter.Filter?.ParameterName))
                    });
            }

            // Built only when the setting has an assembly schedule set; otherwise the property
            // stays null.
            if (setting.AssemblyScheduleSet != null)
                AssemblyScheduleSettingGroup = new AssemblySchedulerGroupViewModel(setting.AssemblyScheduleSet);
        }

        public ViewType ViewType { get; set; }
        public bool MakeView { get; set; }
        public ElementViewModel ViewFamilyTypeSelected { get; set; }
        public ElementViewModel ViewTemplateSelected { get; set; }
        public ElementViewModel ParentViewSelected { get; set; }
        public ElementViewModel RevitScheduleSelected { get; set; }
        public NamingSchemeViewModel NamingScheme { get; set; }
        public ViewCreationMode CreationModeSelected { get; set; }
        public ElevationDirection ElevationDirectionSelected { get; set; }
        public RoomElevationHeight SelectedRoomElevationHeight { get; set; }
        public ElevationMarkerOption SelectedElevationMarkerOption { get; set; }
        /// <summary>
        /// Display-unit values, as converted in the constructor.
        /// </summary>
        public double ViewCropOffsetNorth { get; set; }
        public double ViewCropOffsetEast { get; set; }
        public double ViewCropOffsetSouth { get; set; }
        public double ViewCropOffsetWest { get; set; }
        public double ElevationMarkerOffset { get; set; }
        public bool IsOrientationEnabled { get; set; }
        public ViewOrientationEnum SelectedViewOrientation { get; set; }
        public bool IsSortingOutputEnabled { get; set; }
        public ViewSortingOption SelectedViewSortingOption { get; set; }
        public ParameterViewModel SelectedSortingParameter { get; set; }
        public bool AvoidDuplicateViews { get; set; }
        public ParameterSetterViewModel ParameterSetterViewModel { get; set; }
        public ScheduleFilterSetViewModel ScheduleFilterSetViewModel { get; set; }
        public AssemblySchedulerGroupViewModel AssemblyScheduleSettingGroup { get; set; }
    }
}
