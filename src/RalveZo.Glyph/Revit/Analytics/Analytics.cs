/*
 * Sends one analytics event through the app's analytics object; a null app sends nothing, and any
 * exception from the call is caught and dropped, so callers continue.
 */
using System;

namespace RalveZo.Glyph.Revit
{
    internal static class Analytics
    {
        internal static void TriggerEvent(GlyphExtApp app, string category, string description, bool isButton = false, string elemProcessedType = null, int elemProcessedCount = 0)
        {
            try
            {
                app?.AppAnalytics.TriggerAnalyticsEvent(category, description, isButton, elemProcessedType, elemProcessedCount);
            }
            catch (Exception)
            {
                //ignored
            }
        }
    }
}
