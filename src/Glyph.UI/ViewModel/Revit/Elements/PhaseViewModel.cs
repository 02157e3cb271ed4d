/*
 * Phase element item with an empty document name and the phase name as its element name.
 */
namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public class PhaseViewModel : ElementViewModel
    {
        public PhaseViewModel(int elementId, string phaseName, string uniqueId) : base(string.Empty, elementId, uniqueId, phaseName)
        {

        }
    }
}
