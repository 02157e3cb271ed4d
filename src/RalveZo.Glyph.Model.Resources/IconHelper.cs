using System;
using System.IO;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.Model.Resources
{
    public static class IconHelper
    {
        /// <summary>
        /// The icon (a base64 PNG) of a task or bundle button: the Glyph icon embedded in the add-in, which every action and object shares.
        /// </summary>
        public static string GetBase64IconBasedOnTask(ItemAction action, TaskObject actionObject)
        {
            using (var stream = AssemblyUtil.StreamResourceFromDLL(typeof(IconHelper).Assembly, "Resources.ChaosGlyph32.png"))
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return Convert.ToBase64String(bytes.ToArray());
            }
        }
    }
}
