/*
 * A phase entry that adds nothing to the base; the phase name becomes its element name.
 */
namespace RalveZo.Glyph.UI.ViewModels.Revit.Elements
{
    public class PhaseViewModel : ElementViewModel
    {
        #region Constructors

        public PhaseViewModel(int elementId, string phaseName, string uniqueId)
            : base(elementId, uniqueId, phaseName) { }

        #endregion Constructors
    }
}
