/*
 * Writes messages and exceptions to the debug output; calls to either Log vanish from builds
 * without DEBUG.
 */
using System.Diagnostics;

namespace RalveZo.Glyph.Model.Utilities
{
    public static class DebugLogger
    {
        [Conditional("DEBUG")]
        public static void Log(string message) => Debug.WriteLine(message);

        [Conditional("DEBUG")]
        public static void Log(System.Exception exception) => Debug.WriteLine(exception);
    }
}
