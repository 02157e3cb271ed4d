/*
 * A naming unit holding a fixed separator string: it flags itself with IsSeparator and stores the
 * given text in Value for its parent naming scheme.
 */
using RalveZo.Glyph.UI.ViewModel.ViewModels.Settings.NamingSettings;

namespace RalveZo.Glyph.UI.ViewModels.Settings.NamingSettings.NamingUnits
{
    public class SeparatorNamingUnitViewModel : NamingUnitViewModel
    {
        #region Constructors
        
        public SeparatorNamingUnitViewModel(NamingSchemeViewModel parent, string val)
            : base(parent)
        {
            this.IsSeparator = true;
            this.Value = val;
        }

        #endregion
    }
}
