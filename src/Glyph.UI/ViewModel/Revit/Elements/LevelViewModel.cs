/*
 * Level element item that adds its elevation and passes the name before the unique id to the base.
 */
namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public partial class LevelViewModel : ElementViewModel
    {
        public LevelViewModel(string docName, int elementId, string elementName, double elevation, string uniqueId) : base(docName, elementId, uniqueId, elementName)
        {
            Elevation = elevation;
        }


    }
}
