/*
 * Turns the sheet-creation form's current values into a SheetCreationSettings object, which
 * callers reach through the base class's CommandSettings property. Each parameter row becomes a
 * GlyphFilter, and the set is tagged with the sheet category. The result is null when no sheet
 * number has been entered.
 */
using System.Linq;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Sheets;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.ParameterSetter;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Glyph.UI.ViewModel.Revit.Views;
using RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections;
using RalveZo.Glyph.UI.ViewModel.ViewModels.Settings.NamingSettings;
using RalveZo.Glyph.UI.ViewModel.State;
using Parameter = RalveZo.Glyph.UI.ViewModel.Revit.ParameterViewModel;
using RalveZo.Glyph.Revit.Convert.UI;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Sheets
{
    public partial class TaskSheetCreationSettingsViewModel : BaseCommandSettingViewModel
    {
        protected override IGlyphTaskSettings GetCommandSettings()
        {
            // A sheet number that is null, empty or only whitespace yields no settings at all, so
            // CommandSettings returns null instead of a half-filled object.
            if (!string.IsNullOrWhiteSpace(SheetNumber))
            {
                // Each parameter set maps to exactly one filter. A row with no chosen parameter
                // keeps a null ParameterName instead of being dropped, so the filter count always
                // equals the row count.
                GlyphFilterSet parameterSetter = new GlyphFilterSet()
                {
                    Filters =
                        ParameterSetterViewModel.ParameterSets.Select(f => new GlyphFilter
                        {
                            CategoryId = f.Category,
                            ParameterName = f.CurrentParameter?.ParameterName,
                            Input = f.CurrentUserInput
                        }).ToList(),
                    Category = EnumToIntConverter.SheetCategoryEnum
                };

                SheetCreationSettings sheetCreation = new SheetCreationSettings()
                {
                    SheetNumber = SheetNumber,
                    SheetNaming = NamingScheme.GetScheme(),
                    NumberOfSheets = NumberOfSheets,
                    NumberOfSheetsPerElement = NumberOfSheetsPerElement,
                    ParameterSetter = parameterSetter,
                    UseAsGenericTask = UseAsGenericTask,
                    AvoidDuplicateSheets = AvoidDuplicateSheets
                };

                // With no title block chosen, TitleBlockTypeUniqueId is not assigned here.
                if (TitleBlockType != null)
                    sheetCreation.TitleBlockTypeUniqueId = TitleBlockType.UniqueId;

                return sheetCreation;
            }
            else
            {
                return null;
            }

        }
    }
}
