using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Glyph.Model.Task;

namespace RalveZo.Glyph.Core.State
{
    /// <summary>
    /// The Revit side of the session: the application, the active document and the task list it keeps.
    /// </summary>
    public static class RevitState
    {
        public static UIControlledApplication UiControlledApplication { get; set; }
        public static UIApplication UiApplication { get; set; }
        public static Document Document { get; set; }
        public static Document PreviousDocument { get; set; }
        public static GlyphItemList GlyphItemList { get; set; }
        public static DisplayUnit DisplayUnitSystem => Document?.DisplayUnitSystem ?? DisplayUnit.IMPERIAL;
    }
}
