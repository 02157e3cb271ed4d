namespace RalveZo.Glyph.UI.ViewModel.Revit.Views
{
    public partial class SheetViewModel
    {
        public string SheetNumber { get; set; }
    }

    public partial class ViewTemplateViewModel
    {
        /// <summary>The kind of view the template is for.</summary>
        public string ViewTypeName { get; set; }
    }
}
