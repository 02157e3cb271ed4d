/*
 * A WPF user control whose constructor just loads its component content from markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalveZo.Glyph.UI.Controls
{
    public partial class NavigationBar : UserControl
    {
        public NavigationBar()
        {
            InitializeComponent();
        }
    }
}
