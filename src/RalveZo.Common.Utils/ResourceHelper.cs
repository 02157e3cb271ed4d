using System;
using System.IO;
using System.Reflection;

namespace RalveZo.Common.Utils
{
    public static class ResourceHelper
    {
        /// <summary>
        /// The address of a file that ships beside the assembly, by its path relative to the assembly's folder.
        /// </summary>
        public static Uri GetLocationUri(string relativePath, Assembly assembly)
        {
            var folder = Path.GetDirectoryName(assembly.Location) ?? string.Empty;
            return new Uri(Path.Combine(folder, relativePath.Replace('/', Path.DirectorySeparatorChar)));
        }
    }
}
