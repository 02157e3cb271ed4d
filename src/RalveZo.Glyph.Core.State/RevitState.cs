using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Glyph.Model.Task;
using RalveZo.Licensing.DotNet;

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
        public static LicenseStateManager LicenseManager { get; set; }

        /// <summary>
        /// True only for a user whose licence is Active or Trialing; otherwise the user is asked to log in, and it stays
        /// false unless that gives a valid licence.
        /// </summary>
        public static bool VerifyUser()
        {
            var manager = LicenseManager;
            if (manager == null) return false;
            return manager.HasValidLicense || manager.LoginWithCustomerPortal();
        }
    }
}
