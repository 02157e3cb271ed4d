/*
 * Moves legend-creation settings between the stored LegendCreationSettings model and the editable
 * view-model properties. The constructor converts stored lengths into display units and resolves
 * stored unique IDs against the lists held by RevitStateViewModel.Instance. GetCommandSettings
 * reverses both steps: it turns lengths back using the same GlyphState unit and turns selections
 * back into unique IDs.
 */
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.ParameterSetter;
using RalveZo.Glyph.UI.ViewModel.Revit.Views;
using RalveZo.Glyph.UI.ViewModel.State;
using Parameter = RalveZo.Glyph.UI.ViewModel.Revit.ParameterViewModel;
using System.Linq;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Views
{
    public partial class
        TaskCreateLegendCategorySettingsViewModel:
            BaseCommandSettingViewModel
    {

        /// <summary>
        /// Both offsets are converted with the current GlyphState.Instance.RevitGlyphUnit. A model
        /// saved under one unit setting is therefore shown in whatever unit is active when the form
        /// opens.
        /// </summary>
        public TaskCreateLegendCategorySettingsViewModel(LegendCreationSettings createLegendSettings)
        {
            OffsetBetweenFamilyTypes =
                UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit,
                    createLegendSettings.Offset);
            
            ObservableCollection<ElementViewModel> viewTemplates = RevitStateViewModel.Instance.ViewTemplates;
            // A stored ID that matches no template falls back to the first template in the list.
            // With an empty list the selection stays null.
            ViewTemplateSelected = viewTemplates.FirstOrDefault(x => x.UniqueId.Equals(createLegendSettings.ViewTemplate)) ??
                                   viewTemplates.FirstOrDefault(); ;
            
            DimensionTypeSelected = RevitStateViewModel.Instance
                                        .DimensionTypes.FirstOrDefault(x => x.UniqueId.Equals(createLegendSettings.DimensionTypeUniqueId))
                                    ?? RevitStateViewModel.Instance.DimensionTypes.FirstOrDefault();
        
            OffsetDimensions = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(
                GlyphState.Instance.RevitGlyphUnit,
                createLegendSettings.DimensionOffset);
            CreateDimensions = createLegendSettings.CreateLegendDimensions;
            OverrideDimension = createLegendSettings.OverrideDimension;
            OverrideDimensionText = createLegendSettings.OverrideDimensionText;

            // Phases follow the same match-or-first rule, so an unmatched created or demolition
            // phase ID becomes the first phase in the list.
            PhaseCreatedSelected = RevitStateViewModel.Instance.Phases.FirstOrDefault(p => p.UniqueId.Equals(createLegendSettings.PhaseCreatedUniqueId)) ??
                                   RevitStateViewModel.Instance.Phases.FirstOrDefault();
            PhaseDemoSelected = RevitStateViewModel.Instance.Phases.FirstOrDefault(p => p.UniqueId.Equals(createLegendSettings.PhaseDemoUniqueId)) ??
                                RevitStateViewModel.Instance.Phases.FirstOrDefault();
        }

        protected override IGlyphTaskSettings GetCommandSettings()
        {
            // A missing dimension type or view template is written as an empty string. On reload
            // the constructor's lookup finds no match for it and falls back to the first list
            // entry, so a blank choice does not survive a save-and-reopen.
            return new LegendCreationSettings()
            {
                Offset = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit,
                    OffsetBetweenFamilyTypes),
                CreateLegendDimensions = CreateDimensions,
                DimensionTypeUniqueId = DimensionTypeSelected == null? "" : DimensionTypeSelected.UniqueId,
                OverrideDimension = OverrideDimension,
                OverrideDimensionText = OverrideDimensionText,
                ViewTemplate = ViewTemplateSelected == null? "" : ViewTemplateSelected.UniqueId,
                DimensionOffset = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(
                    GlyphState.Instance.RevitGlyphUnit,
                    OffsetDimensions),
                PhaseCreatedUniqueId = PhaseCreatedSelected.UniqueId,
                PhaseDemoUniqueId = PhaseDemoSelected.UniqueId
            };
        }
    }
}
