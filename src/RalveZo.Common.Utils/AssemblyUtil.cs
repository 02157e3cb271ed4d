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

        public static string GetAssemblyVersionStr(Assembly assembly) => assembly.GetName().Version.ToString();
    }
}
