/*
 * Sheet item with an empty document name, keeping the sheet number next to its name.
 */
namespace RalveZo.Glyph.UI.ViewModel.Revit.Views
{
    public partial class SheetViewModel : Elements.ElementViewModel
    {
        public string SheetName => ElementName;
        public SheetViewModel(string sheetName, string sheetNumber, int elementId, string uniqueId) : base(string.Empty, elementId, uniqueId, sheetName)
        {
            SheetNumber = sheetNumber;
        }


        /// <summary>
        /// Sheet number "A101" and name "Plan" give "A101 : Plan".
        /// </summary>
        public override string ToString()
        {
            return $"{SheetNumber} : {SheetName}";
        }
    }
}
