using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;

namespace RalveZo.Revit.Application.Ribbon
{
    /// <summary>
    /// The add-in's ribbon: its tab and panels, its buttons, and their icons and texts.
    /// </summary>
    public static class RibbonHelper
    {
        private static string addInTabName;

        /// <summary>
        /// The panel of that name in the add-in's tab (the Add-Ins tab until <see cref="AddButtons"/> makes one), made when missing.
        /// </summary>
        public static RibbonPanel GetOrCreateRibbonPanel(string panelName)
        {
            var app = EvolveExternalApplication.UiControlledApplication;
            var panels = addInTabName == null ? app.GetRibbonPanels() : app.GetRibbonPanels(addInTabName);
            return panels.FirstOrDefault(p => p.Name == panelName)
                   ?? (addInTabName == null ? app.CreateRibbonPanel(panelName) : app.CreateRibbonPanel(addInTabName, panelName));
        }

        /// <summary>
        /// The buttons in the panel of the tab, both made when missing.
        /// </summary>
        public static void AddButtons(List<RibbonButton> buttons, string tabName, string panelName)
        {
            if (!Autodesk.Windows.ComponentManager.Ribbon.Tabs.Any(t => t.Title == tabName))
                EvolveExternalApplication.UiControlledApplication.CreateRibbonTab(tabName);
            addInTabName = tabName;
            var panel = GetOrCreateRibbonPanel(panelName);
            foreach (var button in buttons)
                AddSingleRibbonButton(panel, button);
        }

        /// <summary>
        /// Adds the button to the panel. Where WPF's imaging cannot load (outside Windows), the button is added without its images.
        /// </summary>
        public static RibbonItem AddSingleRibbonButton(RibbonPanel panel, RibbonButton button)
        {
            PushButtonData data;
            try
            {
                data = button;
            }
            catch (Exception e) when (e is TypeLoadException || e is FileNotFoundException)
            {
                data = new PushButtonData("cmd" + Regex.Replace(button.Text, "\\W", string.Empty), button.Text, button.AssemblyPath, button.Command.FullName)
                {
                    LongDescription = "",
                    ToolTip = button.Tooltip,
                    AvailabilityClassName = button.AvailabilityClassName
                };
                if (!string.IsNullOrEmpty(button.HelpUrl))
                    data.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, button.HelpUrl));
            }
            return panel.AddItem(data);
        }

        /// <summary>
        /// Sets the icon (a base64 PNG) of the add-in's button of that name; <paramref name="succeeded"/> tells whether the icon could be read.
        /// </summary>
        public static void UpdateRibbonItemIcon(string iconBase64, string ribbonItemName, out bool succeeded)
        {
            succeeded = false;
            var button = GetAddInItems().OfType<Autodesk.Revit.UI.RibbonButton>().FirstOrDefault(i => i.Name == ribbonItemName);
            if (button == null || string.IsNullOrEmpty(iconBase64)) return;
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(Convert.FromBase64String(iconBase64));
                image.EndInit();
                image.Freeze();
                button.LargeImage = image;
                button.Image = image;
                succeeded = true;
            }
            catch (Exception e) when (e is FormatException || e is NotSupportedException)
            {
            }
        }

        /// <summary>
        /// The name on two lines, broken at the space nearest its middle, as ribbon buttons show two lines of text.
        /// </summary>
        public static string SplitButtonNameIntoTwoSentences(string name)
        {
            if (string.IsNullOrEmpty(name) || !name.Contains(' ')) return name;
            var at = Enumerable.Range(0, name.Length).Where(i => name[i] == ' ').OrderBy(i => Math.Abs(i - name.Length / 2)).First();
            return name.Substring(0, at) + "\n" + name.Substring(at + 1);
        }

        private static IEnumerable<RibbonItem> GetAddInItems()
        {
            var app = EvolveExternalApplication.UiControlledApplication;
            return (addInTabName == null ? app.GetRibbonPanels() : app.GetRibbonPanels(addInTabName)).SelectMany(p => p.GetItems());
        }
    }
}
