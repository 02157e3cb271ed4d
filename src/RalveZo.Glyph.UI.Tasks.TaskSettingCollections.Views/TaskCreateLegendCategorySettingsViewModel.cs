/*
 * Edits the settings for a legend-creation task and converts them back into
 * LegendCreationSettings. The two offsets are stored in the settings and shown in the project's
 * display units. UnitUtil converts them in each direction using RevitState.DisplayUnitSystem. The
 * view template, dimension type and both phases are restored by matching UniqueIds against the
 * lists in RevitStateViewModel.Instance. When nothing matches, the first item of the list is used.
 * Each setter raises PropertyChanged only when the value actually changes.
 */
using RalveZo.Glyph.Core.CommandSettings;
using RalveZo.Glyph.Core.CommandSettings.Sheets;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.UI.State;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Glyph.UI.ViewModels.Revit.Views;
using System.Linq;
using UnitUtil = RalveZo.Revit.UnitUtil;

namespace RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Views
{
    public class TaskCreateLegendCategorySettingsViewModel : BaseCommandSettingViewModel
    {
        /// <summary>
        /// Offset between family types, held in display units. It is converted back only in
        /// GetCommandSettings.
        /// </summary>
        private double _offsetBetweenFamilyTypes;
        private ElementViewModel _viewTemplateSelected;
        private bool _createDimensions;
        /// <summary>
        /// Dimension offset, also held in display units while it is being edited.
        /// </summary>
        private double _offsetDimensions;
        private ElementViewModel _dimensionTypeSelected;
        private bool _overrideDimension;
        private string _overrideDimensionText;
        /// <summary>
        /// The phase used for created elements. Phases match by UniqueId and fall back to the
        /// project's first phase.
        /// </summary>
        private ElementViewModel _phaseCreatedSelected;
        /// <summary>
        /// The phase used for demolition. It uses the same lookup and fallback as the created
        /// phase.
        /// </summary>
        private ElementViewModel _phaseDemoSelected;
        private bool _createFamilyTypeMark;

        public double OffsetBetweenFamilyTypes
        {
            get
            {
                return this._offsetBetweenFamilyTypes;
            }
            set
            {
                TaskCreateLegendCategorySettingsViewModel categorySettingsViewModel = this;
                double offsetBetweenFamilyTypes = this._offsetBetweenFamilyTypes;
                // An exact double comparison. A NaN never equals itself, so assigning NaN always
                // stores and notifies.
                if (offsetBetweenFamilyTypes == value)
                {
                    return;
                }
                this._offsetBetweenFamilyTypes = value;
                categorySettingsViewModel.OnPropertyChanged("OffsetBetweenFamilyTypes");
            }
        }

        public ElementViewModel ViewTemplateSelected
        {
            get
            {
                return this._viewTemplateSelected;
            }
            set
            {
                TaskCreateLegendCategorySettingsViewModel categorySettingsViewModel = this;
                ElementViewModel viewTemplateSelected = categorySettingsViewModel._viewTemplateSelected;
                ElementViewModel newValue = value;
                // object.Equals treats two nulls as equal, so clearing an already empty selection
                // raises nothing.
                if (object.Equals((object)viewTemplateSelected, (object)newValue))
                    return;
                this._viewTemplateSelected = newValue;
                categorySettingsViewModel.OnPropertyChanged("ViewTemplateSelected");
            }
        }

        public bool CreateDimensions
        {
            get
            {
                return this._createDimensions;
            }
            set
            {
                TaskCreateLegendCategorySettingsViewModel categorySettingsViewModel = this;
                // Boolean setters return early when the value is the same. Repeated assignments
                // from bindings therefore cause no extra notifications.
                bool flag = categorySettingsViewModel._createDimensions;
                bool flag1 = value;
                if (flag == flag1)
                    return;
                this._createDimensions = flag1;
                categorySettingsViewModel.OnPropertyChanged("CreateDimensions");
            }
        }

        public double OffsetDimensions
        {
            get
            {
                return this._offsetDimensions;
            }
            set
            {
                TaskCreateLegendCategorySettingsViewModel categorySettingsViewModel = this;
                double offsetDimensions = this._offsetDimensions;
                // Same exact comparison as OffsetBetweenFamilyTypes. A tiny rounding difference
                // from unit conversion counts as a change.
                if (offsetDimensions == value)
                {
                    return;
                }
                this._offsetDimensions = value;
                categorySettingsViewModel.OnPropertyChanged("OffsetDimensions");
            }
        }

        public ElementViewModel DimensionTypeSelected
        {
            get
            {
                return this._dimensionTypeSelected;
            }
            set
            {
                TaskCreateLegendCategorySettingsViewModel categorySettingsViewModel = this;
                ElementViewModel dimensionTypeSelected = this._dimensionTypeSelected;
                ElementViewModel newValue = value;
                // Equal dimension types do not raise a notification, so a re-selection bound in
                // the UI stays quiet.
                if (object.Equals((object)dimensionTypeSelected, (object)newValue))
                {
                    return;
                }
                this._dimensionTypeSelected = newValue;
                categorySettingsViewModel.OnPropertyChanged("DimensionTypeSelected");
            }
        }

        public bool OverrideDimension
        {
            get
            {
                return this._overrideDimension;
            }
            set
            {
                TaskCreateLegendCategorySettingsViewModel categorySettingsViewModel = this;
                bool overrideDimension = this._overrideDimension;
                bool flag = value;
                if (overrideDimension == flag)
                {
                    return;
                }
                this._overrideDimension = flag;
                categorySettingsViewModel.OnPropertyChanged("OverrideDimension");
            }
        }

        public string OverrideDimensionText
        {
            get
            {
                return this._overrideDimensionText;
            }
            set
            {
                TaskCreateLegendCategorySettingsViewModel categorySettingsViewModel = this;
                string overrideDimensionText = this._overrideDimensionText;
                string input = value;
                // An ordinal comparison, so a case-only edit of the override text is treated as a
                // change.
                if (string.Equals(overrideDimensionText, input, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._overrideDimensionText = input;
                categorySettingsViewModel.OnPropertyChanged("OverrideDimensionText");
            }
        }

        public ElementViewModel PhaseCreatedSelected
        {
            get
            {
                return this._phaseCreatedSelected;
            }
            set
            {
                TaskCreateLegendCategorySettingsViewModel categorySettingsViewModel = this;
                ElementViewModel phaseCreatedSelected = this._phaseCreatedSelected;
                ElementViewModel newValue = value;
                // Re-selecting the same created phase is ignored here.
                if (object.Equals((object)phaseCreatedSelected, (object)newValue))
                {
                    return;
                }
                this._phaseCreatedSelected = newValue;
                categorySettingsViewModel.OnPropertyChanged("PhaseCreatedSelected");
            }
        }

        public ElementViewModel PhaseDemoSelected
        {
            get
            {
                return this._phaseDemoSelected;
            }
            set
            {
                TaskCreateLegendCategorySettingsViewModel categorySettingsViewModel = this;
                ElementViewModel phaseDemoSelected = this._phaseDemoSelected;
                ElementViewModel newValue = value;
                // Re-selecting the same demolition phase is ignored here.
                if (object.Equals((object)phaseDemoSelected, (object)newValue))
                {
                    return;
                }
                this._phaseDemoSelected = newValue;
                categorySettingsViewModel.OnPropertyChanged("PhaseDemoSelected");
            }
        }

        public bool CreateFamilyTypeMark
        {
            get
            {
                return this._createFamilyTypeMark;
            }
            set
            {
                TaskCreateLegendCategorySettingsViewModel categorySettingsViewModel = this;
                bool familyTypeMark = this._createFamilyTypeMark;
                bool flag = value;
                if (familyTypeMark == flag)
                {
                    return;
                }
                this._createFamilyTypeMark = flag;
                categorySettingsViewModel.OnPropertyChanged("CreateFamilyTypeMark");
            }
        }

        public TaskCreateLegendCategorySettingsViewModel(LegendCreationSettings createLegendSettings)
        {
            // The stored offset is converted into the project's display units so the user edits it
            // in familiar units. GetCommandSettings converts it back with the matching UnitUtil
            // call.
            this.OffsetBetweenFamilyTypes
                = (UnitUtil
                    .ConvertBackToDisplayUnitsBasedOnProjectUnits
                    (
                        RevitState.DisplayUnitSystem,
                        createLegendSettings.Offset
                    ));

            var viewTemplatesCollection = RalveZo.Glyph.UI.State.RevitStateViewModel.Instance.ViewTemplates;

            // Finds the stored template by UniqueId. The as-cast turns any match that is not a
            // ViewTemplateViewModel into null, and the ?? then falls back to the first template,
            // cast the same way. The result is null when the list is empty or holds no template of
            // that type.
            this.ViewTemplateSelected
                = (viewTemplatesCollection
                    .FirstOrDefault(x => x.UniqueId.Equals(createLegendSettings.ViewTemplate))
                        as ViewTemplateViewModel
                        ?? viewTemplatesCollection
                            .FirstOrDefault() as ViewTemplateViewModel);

            // If no dimension type has the stored UniqueId, the first dimension type in the
            // project is used. It stays null only when there are none.
            this.DimensionTypeSelected
                = (RalveZo.Glyph.UI.State.RevitStateViewModel.Instance.DimensionTypes
                    .FirstOrDefault(x => x.UniqueId.Equals(createLegendSettings.DimensionTypeUniqueId))
                        ?? RalveZo.Glyph.UI.State.RevitStateViewModel.Instance.DimensionTypes.FirstOrDefault());

            // Converted to display units in the same way as the family-type offset.
            this.OffsetDimensions
                = (UnitUtil
                    .ConvertBackToDisplayUnitsBasedOnProjectUnits
                    (
                        RevitState.DisplayUnitSystem,
                        createLegendSettings.DimensionOffset
                    ));

            // Copied directly. These need no lookup or unit conversion.
            this.CreateDimensions            = createLegendSettings.CreateLegendDimensions;
            this.OverrideDimension           = createLegendSettings.OverrideDimension;
            this.OverrideDimensionText       = createLegendSettings.OverrideDimensionText;
            // Falls back to the first phase when the stored id does not match.
            this.PhaseCreatedSelected
                = (RalveZo.Glyph.UI.State.RevitStateViewModel.Instance.Phases
                        .FirstOrDefault(p => p.UniqueId.Equals(createLegendSettings.PhaseCreatedUniqueId))
                    ??
                    RalveZo.Glyph.UI.State.RevitStateViewModel.Instance.Phases.FirstOrDefault());
            // Uses the same fallback as the created phase. When neither stored id matches, both
            // selections end up on the same first phase.
            this.PhaseDemoSelected
                = (RalveZo.Glyph.UI.State.RevitStateViewModel.Instance.Phases
                        .FirstOrDefault(p => p.UniqueId.Equals(createLegendSettings.PhaseDemoUniqueId))
                    ??
                    RalveZo.Glyph.UI.State.RevitStateViewModel.Instance.Phases.FirstOrDefault());
        }

        /// <summary>
        /// Converts the edited state back to LegendCreationSettings. Both offsets go back through
        /// UnitUtil.GetCorrectUnitsBasedOnProjectUnits. A missing dimension type or view template
        /// is written as an empty string. The phase selections are read with no null check, so both
        /// must be set when this runs.
        /// </summary>
        protected override IGlyphTaskSettings GetCommandSettings()
        {
            return new LegendCreationSettings
                    {
                        Offset       = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, this.OffsetBetweenFamilyTypes),
                        CreateLegendDimensions   = this.CreateDimensions,
                        DimensionTypeUniqueId    = this.DimensionTypeSelected == null ? "" : this.DimensionTypeSelected.UniqueId,
                        OverrideDimension        = this.OverrideDimension,
                        OverrideDimensionText    = this.OverrideDimensionText,
                        ViewTemplate             = this.ViewTemplateSelected == null ? "" : this.ViewTemplateSelected.UniqueId,
                        DimensionOffset          = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, this.OffsetDimensions),
                        PhaseCreatedUniqueId   = this.PhaseCreatedSelected.UniqueId,
                        PhaseDemoUniqueId = this.PhaseDemoSelected.UniqueId
                    };
        }
    }
}
