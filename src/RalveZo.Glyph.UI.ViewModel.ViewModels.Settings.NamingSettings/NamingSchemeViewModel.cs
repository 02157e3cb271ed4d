using RalveZo.Glyph.Model.Settings.NamingScheme;

namespace RalveZo.Glyph.UI.ViewModel.ViewModels.Settings.NamingSettings
{
    /// <summary>
    /// The naming scheme of a task's views or sheets; the page edits its units and hands it back whole.
    /// </summary>
    public class NamingSchemeViewModel : BaseViewModel
    {
        private NamingScheme _scheme;

        public NamingSchemeViewModel(NamingScheme setting)
        {
            _scheme = setting;
        }

        public NamingScheme GetScheme() => _scheme;
    }
}
