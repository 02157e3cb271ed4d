/*
 * A single shared MainWindowViewModel is created once by the static constructor and exposed
 * through Instance.
 */
namespace RalveZo.Glyph.UI.ViewModel
{
    public partial class MainWindowViewModel : BaseViewModel
    {
        public static MainWindowViewModel Instance => instance;

        public MainWindowViewModel()
        {
        }

        public void OnClose()
        {
        }

        static MainWindowViewModel()
        {
            instance = new MainWindowViewModel();
        }
    }
}
