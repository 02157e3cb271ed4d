using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using RalveZo.Glyph.Core.RibbonManagement;
using RalveZo.Glyph.Core.State.Events;
using RalveZo.Glyph.Model.Task;
using RalveZo.Licensing.DotNet;
using RalveZo.Revit.Elements;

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
        /// <summary>The add-in's version, as the windows show it.</summary>
        public static string AppVersion => RalveZo.Glyph.Model.GlyphState.Instance.AppVersion;
        /// <summary>A newer version of the add-in is out (the older task list shows it).</summary>
        public static bool IsUpdateAvailable { get; set; }
        public static GlyphItemList GlyphItemList { get; set; }
        public static DisplayUnit DisplayUnitSystem => Document?.DisplayUnitSystem ?? DisplayUnit.IMPERIAL;
        public static LicenseStateManager LicenseManager { get; set; }
        public static GlyphUpdater Updater { get; set; }

        /// <summary>The 14 task buttons of the ribbon, and the one the user clicked last.</summary>
        public static List<RibbonButtonTaskWrapper> RibbonButtonsTaskWrappers { get; set; }
        public static RibbonButtonTaskWrapper RibbonButtonClicked { get; set; }

        /// <summary>The categories whose elements the UI lists (levels, rooms, scope boxes, views, sheets, title blocks, phases, assemblies).</summary>
        public static IEnumerable<BuiltInCategory> TrackedCategories { get; } = new[]
        {
            BuiltInCategory.OST_Levels, BuiltInCategory.OST_Rooms, BuiltInCategory.OST_VolumeOfInterest, BuiltInCategory.OST_Views,
            BuiltInCategory.OST_Sheets, BuiltInCategory.OST_TitleBlocks, BuiltInCategory.OST_Phases, BuiltInCategory.OST_Assemblies
        };

        /// <summary>Elements of the active document were added, changed or deleted.</summary>
        public static event EventHandler<GlyphRevitChangedEventArgs> RevitChangedEvent;

        public static void InvokeGlyphRevitChangedEvent(IEnumerable<int> added, IEnumerable<int> modified, IEnumerable<int> deleted) =>
            RevitChangedEvent?.Invoke(null, new GlyphRevitChangedEventArgs(added ?? new int[0], modified ?? new int[0], deleted ?? new int[0]));

        public static void ApplicationOnDocumentChanged(object sender, DocumentChangedEventArgs args)
        {
            if (!args.GetDocument().Equals(Document)) return;
            InvokeGlyphRevitChangedEvent(args.GetAddedElementIds().Select(id => id.GetElementIdInteger()),
                args.GetModifiedElementIds().Select(id => id.GetElementIdInteger()),
                args.GetDeletedElementIds().Select(id => id.GetElementIdInteger()));
        }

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
