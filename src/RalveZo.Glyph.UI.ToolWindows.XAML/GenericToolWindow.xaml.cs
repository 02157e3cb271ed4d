using System.Windows;
using RalveZo.Glyph.UI.ViewModel;

namespace RalveZo.Glyph.UI.ToolWindows.XAML
{
	/// <summary>
	/// Interaction logic for GenericToolWindow.xaml
	/// </summary>
	public partial class GenericToolWindow
	{
		/// <summary>
		/// Private, so every window is built with an owner, view model and size.
		/// </summary>
		private GenericToolWindow() {

		}
		/// <summary>
		/// A window constructor to build a tool window at a pre-determined size.
		/// </summary>
		public GenericToolWindow(Window owner, string title, BaseViewModel viewModel, int width, int height, ResizeMode resizeMode) {
			this.Owner = owner;
			this.DataContext = viewModel;
			this.Title = title;
			this.Width = width;
			this.Height = height;
			this.ResizeMode = resizeMode;
			// Runs after the properties are set, so any value the XAML gives them replaces the
			// arguments.
			this.InitializeComponent();
		}
	}

}
