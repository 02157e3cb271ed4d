/*
 * Describes a ribbon push button and converts it implicitly into Revit's PushButtonData. The
 * generic subclass ties a button to a command type and takes the assembly path and command class
 * name from that type. It loads the button's icons from embedded resources in the command's
 * assembly, creating an instance of the command to read its icon paths.
 */
using System;
using System.Drawing;
using System.IO;
using Autodesk.Revit.UI;
using RalveZo.Common.Utils;
using System.Text.RegularExpressions;
using System.Reflection;

namespace RalveZo.Revit.Application.Ribbon
{
    public abstract class RibbonButton
    {
        /// <summary>
        /// Removes every non-word character from the button text to form the internal button name,
        /// so "Save &amp; Close" becomes cmdSaveClose.
        /// </summary>
        static Regex commandNonWordChars = new Regex("\\W", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);

        public abstract string Text { get; set; }
        public abstract Bitmap Icon { get; }
        public abstract string Tooltip { get; set; }
        public abstract Bitmap TooltipIcon { get; }
        public abstract Type Command { get; }
        public abstract string AssemblyPath { get; }
        public string AvailabilityClassName { get; set; }
        /// <summary>
        /// Use an Html URL to provide command help.
        /// </summary>
        public string HelpUrl { get; set; }

        public static implicit operator PushButtonData(RibbonButton item)
        {
            // The icon is rescaled to 16 and 32 pixels for the small and large images, and the
            // tooltip icon to 192 pixels. A null bitmap leaves the matching image unset.
            PushButtonData pbd = new PushButtonData(
              "cmd" + commandNonWordChars.Replace(item.Text, string.Empty),
              item.Text,
              item.AssemblyPath,
              item.Command.FullName)
            {
                LongDescription = "",
                ToolTip = item.Tooltip,
                Image = item.Icon == null ? null : ImageUtil.ConvertFromImage(new Bitmap(item.Icon, 16, 16)),
                LargeImage = item.Icon == null ? null : ImageUtil.ConvertFromImage(new Bitmap(item.Icon, 32, 32)),
                ToolTipImage = item.TooltipIcon == null ? null : ImageUtil.ConvertFromImage(new Bitmap(item.TooltipIcon, 192, 192)),
                AvailabilityClassName = item.AvailabilityClassName
            };
            // Contextual help is attached only when a non-empty URL is given.
            if (item.HelpUrl != null && item.HelpUrl != "")
            {
                var _contextualHelp = new Autodesk.Revit.UI.ContextualHelp(Autodesk.Revit.UI.ContextualHelpType.Url, item.HelpUrl);
                pbd.SetContextualHelp(_contextualHelp);
            }

            return pbd;
        }
    }


    public class RibbonButton<T> : RibbonButton where T : EvolveRevitCommand, new()
    {
        protected Assembly commandAssembly;
        public RibbonButton()
        {
            commandAssembly = typeof(T).Assembly;
        }

        public override string Text { get; set; }
        public override string Tooltip { get; set; } = string.Empty;
        public override Bitmap Icon
        {
            get
            {
                // Every read creates a new command instance just to get its icon path. A blank
                // path falls back to the default icon resource in the command's assembly, and a
                // missing resource stream returns null.
                T revitExternalCommand = new T();
                string path = revitExternalCommand.IconPath;
                Stream stream;
                if (string.IsNullOrWhiteSpace(path))
                    stream = AssemblyUtil.StreamResourceFromDLL(commandAssembly, "Resources.RalveZoIcon128.png");
                else
                    stream = commandAssembly.GetManifestResourceStream(path);
                if (stream != null)
                    return new Bitmap(stream);
                return null;
            }
        }
        public override Bitmap TooltipIcon
        {
            get
            {
                // The tooltip icon has no default, so a blank path or a missing resource returns
                // null.
                T revitExternalCommand = new T();
                string path = revitExternalCommand.TooltipIconPath;
                if (string.IsNullOrWhiteSpace(path))
                    return null;
                Stream stream = commandAssembly.GetManifestResourceStream(path);
                if (stream != null)
                    return new Bitmap(stream);
                return null;
            }
        }
        public override Type Command { get; } = typeof(T);
        public override string AssemblyPath { get; } = typeof(T).Assembly.Location;
    }
}
