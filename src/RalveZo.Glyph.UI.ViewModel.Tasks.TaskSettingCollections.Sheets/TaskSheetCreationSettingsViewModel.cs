/*
 * Builds the sheet-creation page's state from saved SheetCreationSettings. It copies the plain
 * values and turns stored identifiers into view models drawn from the current Revit state. The
 * title block and the parameter sets are resolved at construction, so the result depends on what
 * the open document offers at that moment.
 */
using System.Linq;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.ViewModel.ParameterSetter;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.State;
using RalveZo.Glyph.UI.ViewModel.ViewModels.Settings.NamingSettings;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Sheets
{
    public partial class TaskSheetCreationSettingsViewModel
    {
        public TaskSheetCreationSettingsViewModel(SheetCreationSettings createSettings, TaskObject taskObject)
        {
            UseAsGenericTask = createSettings.UseAsGenericTask;
            AvoidDuplicateSheets = createSettings.AvoidDuplicateSheets;
            NumberOfSheets = createSettings.NumberOfSheets;
            NumberOfSheetsPerElement = createSettings.NumberOfSheetsPerElement;
            SheetNumber = createSettings.SheetNumber;
            var titleBlocks = RevitStateViewModel.Instance.TitleBlocks;
            // Falls back to the first title block when the saved unique id matches none, and is
            // null when the document has no title blocks.
            TitleBlockType = titleBlocks.FirstOrDefault(x => x.UniqueId.Equals(createSettings.TitleBlockTypeUniqueId)) ?? titleBlocks.FirstOrDefault();
            NamingScheme = new NamingSchemeViewModel(createSettings.SheetNaming);
            // The parameter setter is scoped to the sheet category before the saved parameter sets
            // are added to it.
            ParameterSetterViewModel = new ParameterSetterViewModel(EnumToIntConverter.SheetCategoryEnum);
            ParameterSetterViewModel.AddParameterSets(createSettings.ParameterSetter);
        }

        public string SheetNumber { get; set; }
        public NamingSchemeViewModel NamingScheme { get; set; }
        public int NumberOfSheets { get; set; }
        public int NumberOfSheetsPerElement { get; set; }
        public bool UseAsGenericTask { get; set; }
        /// <summary>The settings make generic sheets (not one per element); the older settings page shows their template.</summary>
        public bool IsGenericCreation { get; set; }
        public bool AvoidDuplicateSheets { get; set; }
        public ElementViewModel TitleBlockType { get; set; }
        public ParameterSetterViewModel ParameterSetterViewModel { get; set; }
    }
}
