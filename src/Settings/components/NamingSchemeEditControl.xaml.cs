using RalveZo.Glyph.Core;
using RalveZo.Glyph.Core.Models;
using RalveZo.Glyph.State;
using RalveZo.Glyph.UI.Controls.Settings.SubViews;
using System.Windows;
using System.Windows.Controls;

namespace RalveZo.Glyph.UI.Controls.Settings.Components {
    /// <summary>
    /// Interaction logic for NamingSchemeEditControl.xaml
    /// </summary>
    public partial class NamingSchemeEditControl : UserControl {


        /// <summary>
        /// Gets or sets our title
        /// </summary>
        public string Title { get; set; } = "Naming Scheme";

        public NamingSchemeEditControl() {
            InitializeComponent();
        }

    }

}
