/*
 * View model for a home/about panel whose constructor fills four fixed text properties, the app
 * name, forum address, introduction and credit line; nothing shown here changes them later.
 */
using RalveZo.Glyph.UI.ViewModel;
using System;

namespace RalveZo.Glyph.UI.Controls
{
    public partial class HomeControlViewModel : BaseViewModel
    {
        public HomeControlViewModel()
        {
            AppName = "About Glyph";
            ForumURL = "https://forum.vendor.example/c/glyph/7";
            // The two Environment.NewLine pairs leave a blank line between the two paragraphs of
            // the introduction.
            Introduction = $"Glyph helps you automate the mundane tasks of your everyday workflow in Revit, such as creating sheets, views, tags or dimensions.{Environment.NewLine}{Environment.NewLine}It also gives you the possibility to adjust the settings of each task, such as the naming of the views or the placement of the dimensions.";
            About = "By Example Studio";
        }
    }
}
