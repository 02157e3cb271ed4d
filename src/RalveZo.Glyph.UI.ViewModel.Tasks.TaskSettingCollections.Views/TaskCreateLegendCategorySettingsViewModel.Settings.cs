/*
 * Holds the legend task's settings as plain properties: the view template, whether to add
 * dimensions and with which type and offset, an optional override of the dimension text, and the
 * phases to use for created and demolished elements.
 */
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Views
{
    public partial class TaskCreateLegendCategorySettingsViewModel
    {
        /// <summary>Spacing between the family types placed in the legend, in display units.</summary>
        public double OffsetBetweenFamilyTypes { get; set; }
        public ElementViewModel ViewTemplateSelected { get; set; }
        public bool CreateDimensions { get; set; }
        public ElementViewModel DimensionTypeSelected { get; set; }
        public double OffsetDimensions { get; set; }
        public bool OverrideDimension { get; set; }
        public string OverrideDimensionText { get; set; }
        public ElementViewModel PhaseCreatedSelected { get; set; }
        public ElementViewModel PhaseDemoSelected { get; set; }
    }
}
