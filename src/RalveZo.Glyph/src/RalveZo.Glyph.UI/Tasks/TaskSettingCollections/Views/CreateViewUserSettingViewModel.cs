/*
 * Turns one stored ViewCreationSetting for a task object into bindable state for a view-creation
 * settings form, and lets the user change a room schedule selection. The constructor is the only
 * place the setting is read. It sets ViewType first, because the view family type and parent view
 * lookups filter on the family name derived from it. It then resolves the stored unique ids
 * against the shared RevitStateViewModel collections, falling back to the first entry when no id
 * matches. Every public setter ignores a value equal to the current one and raises change
 * notification otherwise. Schedule state, the schedule change command and the schedule filters are
 * built only for room tasks whose view type is Schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RalveZo.Common.Enums.Revit;
using RalveZo.Common.Extensions;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.Core.CommandSettings.Views;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.Settings.NamingScheme;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.ParameterSetter;
using RalveZo.Glyph.UI.State;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Glyph.UI.ViewModels.Revit.Views;
using RalveZo.Glyph.UI.ViewModels.Settings.NamingSettings;
using RalveZo.Revit;

namespace RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Views
{
    public class CreateViewUserSettingViewModel : BaseViewModel
    {
        private ViewType _viewType;
        private bool _makeView;
        private ViewFamilyTypeViewModel _viewFamilyTypeSelected;
        private ViewTemplateViewModel _viewTemplateSelected;
        private double _viewCropOffset;
        private NamingSchemeViewModel _namingScheme;
        private RevitViewViewModel _parentViewSelected;
        /// <summary>
        /// Backs the private _revitScheduleSelected property, which remembers the last schedule the
        /// form accepted. _selectedSchedule tracks the live binding through RevitScheduleSelected,
        /// so the two can differ while a selection is being changed.
        /// </summary>
        private RevitScheduleViewModel _revitScheduleSelectedPrivate;
        private RevitScheduleViewModel _selectedSchedule;
        private ScheduleFilterSetViewModel _scheduleFilterSetViewModel;
        private ParameterSetterViewModel _parameterSetterViewModel;
        private IList<ViewCreationMode> _creationModes;
        private ViewCreationMode _creationModeSelected;
        private Visibility _creationModeVisibility;
        private ElevationDirection _elevationDirectionSelected;
        private RoomElevationHeight _selectedRoomElevationHeight;
        private ElevationMarkerOption _selectedElevationMarkerOption;

        public ViewType ViewType
        {
            get => _viewType;
            set
            {
                if (_viewType == value) return;
                _viewType = value;
                // ViewTypeName is computed from ViewType, so it needs its own notification, or
                // bound labels would keep showing the old family name.
                OnPropertyChanged(nameof(ViewTypeName));
                OnPropertyChanged(nameof(ViewType));
            }
        }

        public string ViewTypeName => ViewType.ViewTypeToRevitViewFamilyName();

        public bool MakeView
        {
            get => _makeView;
            set
            {
                if (_makeView == value) return;
                _makeView = value;
                OnPropertyChanged(nameof(MakeView));
            }
        }

        public ViewFamilyTypeViewModel ViewFamilyTypeSelected
        {
            get => _viewFamilyTypeSelected;
            set
            {
                if (Equals(_viewFamilyTypeSelected, value)) return;
                _viewFamilyTypeSelected = value;
                OnPropertyChanged(nameof(ViewFamilyTypeSelected));
            }
        }

        public ViewTemplateViewModel ViewTemplateSelected
        {
            get => _viewTemplateSelected;
            set
            {
                if (Equals(_viewTemplateSelected, value)) return;
                _viewTemplateSelected = value;
                OnPropertyChanged(nameof(ViewTemplateSelected));
            }
        }

        public double ViewCropOffset
        {
            get => _viewCropOffset;
            set
            {
                if (_viewCropOffset == value) return;
                _viewCropOffset = value;
                OnPropertyChanged(nameof(ViewCropOffset));
            }
        }

        public NamingSchemeViewModel NamingScheme
        {
            get => _namingScheme;
            set
            {
                if (Equals(_namingScheme, value)) return;
                _namingScheme = value;
                OnPropertyChanged(nameof(NamingScheme));
            }
        }

        public RevitViewViewModel ParentViewSelected
        {
            get => _parentViewSelected;
            set
            {
                if (Equals(_parentViewSelected, value)) return;
                // Null assignments are dropped silently, so the previous parent view stays
                // selected when a bound list clears its selection.
                if (value != null)
                {
                    _parentViewSelected = value;
                    OnPropertyChanged(nameof(ParentViewSelected));
                }
            }
        }

        /// <summary>
        /// Holds the schedule to restore when the bound selection is cleared.
        /// RevitScheduleTemplateSelectedChanged reads its ElementName to find that schedule again
        /// by name.
        /// </summary>
        private RevitScheduleViewModel _revitScheduleSelected
        {
            get => _revitScheduleSelectedPrivate;
            set
            {
                if (Equals(_revitScheduleSelectedPrivate, value)) return;
                _revitScheduleSelectedPrivate = value;
                OnPropertyChanged(nameof(_revitScheduleSelected));
            }
        }

        public RevitScheduleViewModel RevitScheduleSelected
        {
            get => _selectedSchedule;
            set
            {
                if (Equals(_selectedSchedule, value)) return;
                _selectedSchedule = value;
                OnPropertyChanged(nameof(RevitScheduleSelected));
            }
        }

        /// <summary>
        /// Assigned only in the constructor's room-and-schedule branch, so for every other task or
        /// view type it stays null.
        /// </summary>
        public ICommand ScheduleSelectedChangedCommand { get; }

        public ScheduleFilterSetViewModel ScheduleFilterSetViewModel
        {
            get => _scheduleFilterSetViewModel;
            set
            {
                if (Equals(_scheduleFilterSetViewModel, value)) return;
                _scheduleFilterSetViewModel = value;
                OnPropertyChanged(nameof(ScheduleFilterSetViewModel));
            }
        }

        public ParameterSetterViewModel ParameterSetterViewModel
        {
            get => _parameterSetterViewModel;
            set
            {
                if (Equals(_parameterSetterViewModel, value)) return;
                _parameterSetterViewModel = value;
                OnPropertyChanged(nameof(ParameterSetterViewModel));
            }
        }

        public IList<ViewCreationMode> CreationModes
        {
            get => _creationModes;
            set
            {
                // IList comparison here is by reference, so assigning a new list with the same
                // modes still raises a notification.
                if (Equals(CreationModes, value)) return;
                _creationModes = value;
                OnPropertyChanged(nameof(CreationModes));
            }
        }

        public ViewCreationMode CreationModeSelected
        {
            get => _creationModeSelected;
            set
            {
                if (_creationModeSelected == value) return;
                _creationModeSelected = value;
                OnPropertyChanged(nameof(CreationModeSelected));
            }
        }

        public Visibility CreationModeVisibility
        {
            get => _creationModeVisibility;
            set
            {
                if (_creationModeVisibility == value) return;
                _creationModeVisibility = value;
                OnPropertyChanged(nameof(CreationModeVisibility));
            }
        }

        /// <summary>
        /// Builds a fresh list on every read, in the enum's declaration order. RoomElevationHeights
        /// and ElevationMarkerOptions below work the same way.
        /// </summary>
        public IList<ElevationDirection> ElevationDirections => Enum
            .GetValues(typeof(ElevationDirection))
            .Cast<ElevationDirection>()
            .ToList();

        public ElevationDirection ElevationDirectionSelected
        {
            get => _elevationDirectionSelected;
            set
            {
                if (_elevationDirectionSelected == value) return;
                _elevationDirectionSelected = value;
                OnPropertyChanged(nameof(ElevationDirectionSelected));
            }
        }

        public IList<RoomElevationHeight> RoomElevationHeights => Enum
            .GetValues(typeof(RoomElevationHeight))
            .Cast<RoomElevationHeight>()
            .ToList();

        public RoomElevationHeight SelectedRoomElevationHeight
        {
            get => _selectedRoomElevationHeight;
            set
            {
                if (_selectedRoomElevationHeight == value) return;
                _selectedRoomElevationHeight = value;
                OnPropertyChanged(nameof(SelectedRoomElevationHeight));
            }
        }

        public IList<ElevationMarkerOption> ElevationMarkerOptions => Enum
            .GetValues(typeof(ElevationMarkerOption))
            .Cast<ElevationMarkerOption>()
            .ToList();

        public ElevationMarkerOption SelectedElevationMarkerOption
        {
            get => _selectedElevationMarkerOption;
            set
            {
                if (_selectedElevationMarkerOption == value) return;
                _selectedElevationMarkerOption = value;
                OnPropertyChanged(nameof(SelectedElevationMarkerOption));
            }
        }

        public CreateViewUserSettingViewModel(TaskObject taskProjectElement, ViewCreationSetting setting)
        {
            // ViewType has to be set before the lookups below, which call
            // ViewTypeToRevitViewFamilyName on it.
            ViewType = setting.ViewType;
            MakeView = setting.MakeView;

            var vfts = RevitStateViewModel.Instance.ViewFamilyTypes;
            // Without a stored id, the first view family type is used whose ElementName contains
            // the family name followed by a colon. For example, if the family name is "A", an
            // element named "A: Default" matches. With an id, only an exact UniqueId match counts,
            // and the result is null when none is found.
            ViewFamilyTypeSelected = setting.ViewFamilyTypeId == null
                ? vfts.FirstOrDefault(x => x.ElementName.Contains($"{ViewType.ViewTypeToRevitViewFamilyName()}:")) as
                  ViewFamilyTypeViewModel
                : vfts.FirstOrDefault(f => f.UniqueId.Equals(setting.ViewFamilyTypeId)) as ViewFamilyTypeViewModel;

            var availableTemplates = RevitStateViewModel.Instance.ViewTemplates;
            // A stored template id that no longer exists falls back to the first available
            // template, or to null when the project has no templates.
            ViewTemplateSelected = availableTemplates.FirstOrDefault(x => x.UniqueId.Equals(setting.ViewTemplate)) as
                                        ViewTemplateViewModel
                                    ?? availableTemplates.FirstOrDefault() as ViewTemplateViewModel;

            // The stored offset is passed through the display unit system's conversion before it
            // is shown, so the form edits it in project display units.
            ViewCropOffset = RevitState.DisplayUnitSystem.ConvertBackToDisplayUnitsBasedOnProjectUnits(setting
                                                                                                           .ViewCropOffset);

            // Only views of the same family, found by the same "family name:" prefix test, can
            // serve as parent.
            var revitViews = RevitStateViewModel.Instance.Views
                                                .Where(x => x.ElementName.Contains($"{ViewType.ViewTypeToRevitViewFamilyName()}:"))
                                                .ToObservableCollection();

            // Uses the stored parent id when it matches. Otherwise the first view of the family is
            // chosen, and the property keeps its default when the filtered list is empty.
            ParentViewSelected =
                (revitViews.FirstOrDefault(e => e.UniqueId.Equals(setting.ParentViewIdSelected)) as
                     RevitViewViewModel ?? revitViews.FirstOrDefault()) as RevitViewViewModel;

            // Wraps the stored naming rules in their own view model, so naming edits stay inside
            // that object.
            NamingScheme = new NamingSchemeViewModel(setting.ViewNaming);

            // The allowed modes depend on both the task object and the stored view type. See
            // GetCreationModesByTaskObjectAndViewType.
            CreationModes = GetCreationModesByTaskObjectAndViewType(taskProjectElement,
                                                                    setting.ViewType,
                                                                    out var viewCreationSelected);

            var unused = setting.CreationModeSelected;
            // The selected mode is taken directly from the stored setting.
            CreationModeSelected = setting.CreationModeSelected;

            // The chooser is shown only when there is a real choice. A Level task yields two modes
            // and shows it. A Category task yields one and a NotSet task yields none, and both
            // collapse it.
            CreationModeVisibility = CreationModes.Count > 1
                ? Visibility.Visible
                : Visibility.Collapsed;

            // The setter is built for the view category, and its selectable parameters decide
            // which saved filters can be restored below.
            ParameterSetterViewModel = new ParameterSetterViewModel(EnumToIntConverter.ViewCategoryEnum);

            // Saved parameter filters whose ParameterName is not among the selectable parameters
            // are skipped, so stale names do not reappear as rows.
            if (setting.ParameterSetter != null && setting.ParameterSetter.Filters.Any())
                foreach (var parameter in setting.ParameterSetter.Filters)
                    if (ParameterSetterViewModel.SelectableParametersForFiltering.Any(x =>
                                                                                          x.ParameterName.Equals(
                                                                                              parameter
                                                                                                  .ParameterName)))
                        ParameterSetterViewModel.AddParameterSet(parameter.CategoryId,
                                                                 parameter.ParameterName,
                                                                 parameter.Input);

            // Any exception from the schedule lookups is caught here. The schedule properties then
            // keep whatever values were assigned before the failure.
            try
            {
                if (taskProjectElement.Equals(TaskObject.Room))
                    if (setting.ViewType.Equals(ViewType.Schedule))
                    {
                        var revitSchedules = RevitStateViewModel.Instance.Schedules;
                        // Prefers the schedule whose UniqueId matches the stored template id,
                        // otherwise the first schedule in the project.
                        RevitScheduleSelected = revitSchedules
                            .FirstOrDefault(x =>
                                                x.UniqueId.Equals(setting.RevitScheduleTemplateSelectedUniqueId)) as
                            RevitScheduleViewModel ?? revitSchedules.FirstOrDefault() as RevitScheduleViewModel;
                        // Seeds the remembered schedule, so the restore path in
                        // RevitScheduleTemplateSelectedChanged has something to look up by name.
                        _revitScheduleSelected = RevitScheduleSelected;
                        ScheduleSelectedChangedCommand =
                            new RelayCommand(RevitScheduleTemplateSelectedChanged);
                        // With no schedule at all, ScheduleFilterSetViewModel stays null rather
                        // than empty.
                        if (RevitScheduleSelected != null)
                            ScheduleFilterSetViewModel =
                                BuildScheduleFilterSetViewModel(setting.RoomScheduleFilters);
                    }
            }
            catch (Exception)
            {
            }

            var unused2 = setting.DirectionSelected;
            // The elevation direction, room elevation height and marker option are copied from the
            // setting as stored.
            ElevationDirectionSelected = setting.DirectionSelected;

            var unused3 = setting.RoomElevationHeight;
            SelectedRoomElevationHeight = setting.RoomElevationHeight;

            var unused4 = setting.ElevationMarkerOption;
            SelectedElevationMarkerOption = setting.ElevationMarkerOption;
        }

        /// <summary>
        /// Returns the creation modes a task object supports for a view type. Each branch always
        /// includes NewView, apart from NotSet, which returns an empty list. The out value starts
        /// as NewView and changes only for rooms.
        /// </summary>
        private IList<ViewCreationMode> GetCreationModesByTaskObjectAndViewType(TaskObject      obj,
                                                                                ViewType        type,
                                                                                out ViewCreationMode
                                                                                    viewCreationSelected)
        {
            IList<ViewCreationMode> result = new List<ViewCreationMode>();
            viewCreationSelected = ViewCreationMode.NewView;

            switch (obj)
            {
                // Level tasks always offer a dependent view, whatever the view type.
                case TaskObject.Level:
                    result.Add(ViewCreationMode.NewView);
                    result.Add(ViewCreationMode.Dependent);
                    break;
                case TaskObject.ScopeBox:
                    // For scope boxes, only the four plan kinds offer Dependent. For example, a
                    // ScopeBox task with any other view type gets just NewView.
                    switch (type)
                    {
                        case ViewType.Plan:
                        case ViewType.ReflectedCeilingPlan:
                        case ViewType.StructuralPlan:
                        case ViewType.AreaPlan:
                            result.Add(ViewCreationMode.NewView);
                            result.Add(ViewCreationMode.Dependent);
                            break;
                        default:
                            result.Add(ViewCreationMode.NewView);
                            break;
                    }

                    break;
                case TaskObject.Room:
                    // Room plans and reflected ceiling plans also offer Callout and report it as
                    // the preferred mode. For example, Room with Plan gives [NewView, Callout] and
                    // Callout as the out value.
                    if (type == ViewType.Plan || type == ViewType.ReflectedCeilingPlan)
                    {
                        result.Add(ViewCreationMode.NewView);
                        result.Add(ViewCreationMode.Callout);
                        viewCreationSelected = ViewCreationMode.Callout;
                    }
                    else
                    {
                        result.Add(ViewCreationMode.NewView);
                        viewCreationSelected = ViewCreationMode.NewView;
                    }

                    break;
                case TaskObject.Category:
                    result.Add(ViewCreationMode.NewView);
                    break;
                case TaskObject.NotSet:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Runs when the schedule combo box reports a change, with the command parameter as the
        /// newly chosen item. There are two paths: restore the previous schedule when the selection
        /// was cleared, or accept a new schedule and rebuild its filters.
        /// </summary>
        private void RevitScheduleTemplateSelectedChanged(object o)
        {
            try
            {
                // A null parameter with a null selection means the list dropped its selection. The
                // schedule whose ElementName equals the remembered one is selected again, and the
                // filters are left untouched.
                if (o == null && RevitScheduleSelected == null)
                {
                    RevitScheduleSelected = RevitStateViewModel.Instance.Schedules
                        .FirstOrDefault(s => s.ElementName.Equals(_revitScheduleSelected.ElementName)) as
                        RevitScheduleViewModel;
                    return;
                }

                // Parameters that are not RevitScheduleViewModel instances are ignored, so the
                // filters are rebuilt only for a real schedule.
                if (!(o is RevitScheduleViewModel scheduleSelected)) return;
                if (scheduleSelected == null) return;
                // Records the accepted schedule, so a later cleared selection restores this one.
                _revitScheduleSelected = RevitScheduleSelected;
                // The filter set is rebuilt from scratch for the chosen schedule's element id.
                // Saved filter values from the setting are not reapplied on this path.
                ScheduleFilterSetViewModel =
                    RevitViewModelBuilder.CreateScheduleFilterSetViewModelsBasedOnSelectedSchedule(scheduleSelected.ElementId);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the filter rows from the current schedule, then copies saved values onto rows
        /// with matching names. An empty set is returned when there is no usable schedule (null, or
        /// ElementId -1) or no saved filters.
        /// </summary>
        private ScheduleFilterSetViewModel BuildScheduleFilterSetViewModel(List<RoomScheduleFilter> scheduleFilters)
        {
            if (RevitScheduleSelected == null || RevitScheduleSelected.ElementId == -1 ||
                scheduleFilters == null || scheduleFilters.Count == 0)
                return new ScheduleFilterSetViewModel();

            // Rows come from the schedule itself, so the result only ever contains filters the
            // schedule has. Saved filters without a matching row are dropped.
            var filterSet = RevitViewModelBuilder
                .CreateScheduleFilterSetViewModelsBasedOnSelectedSchedule(RevitScheduleSelected.ElementId);

            var revitSchedule = scheduleFilters.FirstOrDefault();
            if (revitSchedule == null) return new ScheduleFilterSetViewModel();

            // If the first saved filter's name is "EMPTY", the schedule's rows are returned
            // without applying any saved values.
            if (revitSchedule.ParameterFilterSelectedName.Equals("EMPTY")) return filterSet;

            foreach (var scheduleFilter in scheduleFilters)
                if (filterSet.ExistingScheduleFilters.Select(f => f.ParameterFilterSelectedName)
                             .Contains(scheduleFilter.ParameterFilterSelectedName))
                {
                    // When several rows share a name, only the first of them receives the saved
                    // values.
                    var match = filterSet.ExistingScheduleFilters.FirstOrDefault(f =>
                                                                                     f.ParameterFilterSelectedName
                                                                                      .Equals(
                                                                                          scheduleFilter
                                                                                              .ParameterFilterSelectedName));

                    if (match != null)
                    {
                        match.RoomValuesChecked = scheduleFilter.RoomValuesChecked;
                        match.Value = scheduleFilter.Value;

                        // The value text box is enabled only when the row is editable and room
                        // values are not used. For example, IsReadOnly false with
                        // RoomValuesChecked false enables it, while RoomValuesChecked true
                        // disables it regardless of IsReadOnly.
                        if (!match.IsReadOnly && !match.RoomValuesChecked)
                            match.IsValueTextBoxEnabled = true;
                        else
                            match.IsValueTextBoxEnabled = false;
                    }
                }

            return filterSet;
        }
    }
}
