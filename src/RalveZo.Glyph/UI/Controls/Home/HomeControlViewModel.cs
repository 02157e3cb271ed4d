/*
 * Supplies fixed, read-only display text for the home page: the application name, a forum link, an
 * introduction and an attribution line.
 */
#nullable enable
using RalveZo.Glyph.UI.ViewModel;

namespace RalveZo.Glyph.UI.Controls
{
    public class HomeControlViewModel : BaseViewModel
    {
        public string AppName { get; } = "Glyph";
        public string ForumURL { get; } = "https://forum.example/c/glyph/7";

        /// <summary>
        /// Two sentences joined by two line breaks, so they show as separate paragraphs with a
        /// blank line between them.
        /// </summary>
        public string Introduction { get; } =
            string.Format(
                "{0}{1}{2}{3}" ,
                "Glyph helps you automate the mundane tasks of your everyday workflow in Revit, such as creating sheets, views, tags or dimensions.",
                System.Environment.NewLine, System.Environment.NewLine,
                "It also gives you the possibility to adjust the settings of each task, such as the naming of the views or the placement of the dimensions."
            );

        public string About { get; } = "By RalveZo LLC";
    }
}
