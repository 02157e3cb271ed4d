using RalveZo.Glyph.Core;
using RalveZo.Glyph.Model.Models;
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

        /// <summary>
        /// Builds the XAML content. Title is a plain property, so changes made after load do not
        /// update bindings to it.
        /// </summary>
        public NamingSchemeEditControl() {
            InitializeComponent();
        }

    }

}
