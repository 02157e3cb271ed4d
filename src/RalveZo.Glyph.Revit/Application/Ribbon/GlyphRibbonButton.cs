/*
 * A generic ribbon button bound to a command type T. It reports T as the command and T's assembly
 * location as the path, and loads its icons as embedded resources from T's assembly. Each icon
 * getter creates a fresh T to read the resource path, so T must have a parameterless constructor.
 * Icon falls back to a bundled default resource when T gives no path, while TooltipIcon returns
 * null instead.
 */
using Autodesk.Revit.UI;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Revit.Core.Commands;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace RalveZo.Revit.Application.Ribbon
{
    public class GlyphRibbonButton<T> : RibbonButton where T : EvolveRevitCommand, new()
    {
        /// <summary>
        /// Set once in the constructor; both icon getters read resource streams through it.
        /// </summary>
        protected Assembly commandAssembly;

        public override string Tooltip { get; set; } = string.Empty;

        public override System.Type Command { get; } = typeof(T);

        public override System.String AssemblyPath { get; } = typeof(T).Assembly.Location;

        public GlyphRibbonButton() : base()
        {
            // keep the command assembly, this is required to find any resource streams that are part of the command assembly assigned to T
            commandAssembly = typeof(T).Assembly;
        }

        public override System.String Text { get; set; }

        public override System.Drawing.Bitmap Icon
        {
            get
            {
                // A new command instance is created on every read of Icon; nothing is cached.
                var cmd = new T();
                var iconPath = cmd.IconPath;
                Stream manifestResourceStream;

                if (string.IsNullOrWhiteSpace(iconPath))
                {
                    manifestResourceStream = AssemblyUtil.StreamResourceFromDLL(commandAssembly, "Resources.RalveZoIcon128.png");
                }
                else
                {
                    manifestResourceStream = commandAssembly.GetManifestResourceStream(iconPath);
                }
                // A missing resource yields null rather than an exception, so callers must handle
                // a null bitmap.
                if (manifestResourceStream != null)
                {
                    return new Bitmap(manifestResourceStream);
                }
                return null;
            }
        }

        public override System.Drawing.Bitmap TooltipIcon
        {
            get
            {
                var cmd = new T();
                var tooltipIconPath = cmd.TooltipIconPath;
                // Unlike Icon, no default resource is used here when the path is blank.
                if (string.IsNullOrWhiteSpace(tooltipIconPath))
                {
                    return null;
                }

                var manifestResourceStream = commandAssembly.GetManifestResourceStream(tooltipIconPath);

                if (manifestResourceStream != null)
                {
                    return new Bitmap(manifestResourceStream);
                }
                return null;
            }
        }

        public System.Guid TaskIdGuid { get; set; }

        public GlyphExternalCommand GlyphExternalCommand { get; set; }
    }
}
