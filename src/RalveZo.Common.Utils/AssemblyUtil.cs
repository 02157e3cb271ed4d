using System.IO;
using System.Linq;
using System.Reflection;

namespace RalveZo.Common.Utils
{
    public static class AssemblyUtil
    {
        /// <summary>
        /// The assembly's embedded resource whose name ends with the given name (e.g. "Resources.Icon.png"), or null.
        /// </summary>
        public static Stream StreamResourceFromDLL(Assembly assembly, string resourceName)
        {
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(resourceName));
            return name == null ? null : assembly.GetManifestResourceStream(name);
        }

        /// <summary>
        /// Writes the assembly's embedded resource to a temporary file and returns its path, or null when there is no such resource.
        /// </summary>
        public static string DownloadTemporaryResourceFromDLL(Assembly assembly, string resourceName)
        {
            using (var stream = StreamResourceFromDLL(assembly, resourceName))
            {
                if (stream == null) return null;
                var path = Path.Combine(Path.GetTempPath(), resourceName);
                using (var file = File.Create(path)) stream.CopyTo(file);
                return path;
            }
        }

        public static string GetAssemblyVersionStr(Assembly assembly) => assembly.GetName().Version.ToString();
    }
}
