using Autodesk.Revit.DB;
using RalveZo.Revit.CommandQueue;
using RalveZo.Revit.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
namespace RalveZo.Glyph.Core.State
{
    /// <summary>
    /// Revit updater class that monitors elements in a given document for changes to support Glyph's live update features.
    /// </summary>
    public class GlyphUpdater : IUpdater
    {
        private UpdaterId updaterId;
        /// <summary>
        /// Together with the AddInId this forms the UpdaterId. It must stay the same across
        /// sessions for IsUpdaterRegistered to find the registration.
        /// </summary>
        private Guid updaterGuid = new Guid("FBFBF6B2-4C06-42d4-97C1-D1B4EB593EFF");

        /// <summary>
        /// Private so instances come from InitializeUpdater.
        /// </summary>
        private GlyphUpdater(AddInId id)
        {
            this.updaterId = new UpdaterId(id, this.updaterGuid);
        }

        /// <summary>
        /// Gets the UpdaterId for the updater class, which can then be used to monitor changes
        /// </summary>
        /// <returns></returns>
        public UpdaterId GetUpdaterId()
        {
            return this.updaterId;
        }

        /// <summary>
        /// Gets the Name of the Revit updater class responsible for monitoring changes within revit documents.
        /// </summary>
        /// <returns></returns>
        public string GetUpdaterName()
        {
            return "GlyphUpdater";
        }

        public string GetAdditionalInformation()
        {
            return GetUpdaterName() + ", RalveZo, LLC - www.ralvezo.io";
        }
        /// <summary>
        /// Set Change Priority
        /// </summary>
        /// <returns></returns>
        public ChangePriority GetChangePriority()
        {
            return ChangePriority.FloorsRoofsStructuralWalls;
        }

        /// <summary>
        /// Enables the updater, which will cause it to become active and monitor elements within Revit.
        /// </summary>
        public void EnableUpdater()
        {
            UpdaterId updaterId = this.GetUpdaterId();

            // Returns early so repeated calls don't enable twice.
            if (UpdaterRegistry.IsUpdaterEnabled(updaterId))
            {
                return;
            }

            UpdaterRegistry.EnableUpdater(updaterId);
        }

        /// <summary>
        /// Disables the updater, which will cause it to become deactivated until EnableUpdater is called.
        /// </summary>
        public void DisableUpdater()
        {
            UpdaterId updaterId = this.GetUpdaterId();

            if (!UpdaterRegistry.IsUpdaterEnabled(updaterId))
            {
                return;
            }

            // Disabling goes through RevitExecutionQueue on ThreadRouter.Main instead of running
            // inline like EnableUpdater.
            RevitExecutionQueue.Enqueue(() =>
            {
                UpdaterRegistry.DisableUpdater(updaterId);
            }, ThreadRouter.Main);
        }

        /// <summary>
        /// Execute function to handle any changes to tracked/watched elements in Revit. 
        /// </summary>
        /// <param name="data">Data for the changed elements in Revit</param>
        public void Execute(UpdaterData data)
        {
            // Only changes in the document held by RevitState are forwarded. Other open documents
            // are ignored.
            if (!data.GetDocument().Equals(RevitState.Document))
            {
                return;
            }

            // The Select calls are deferred, so the ids are read only when the sequences are
            // enumerated. The ?. operator yields null when Revit returns null.
            IEnumerable<int>? added = data.GetAddedElementIds()?.Select(id => id.GetElementIdInteger());
            IEnumerable<int>? modified = data.GetModifiedElementIds()?.Select(id => id.GetElementIdInteger());
            IEnumerable<int>? deleted = data.GetDeletedElementIds()?.Select(id => id.GetElementIdInteger());
            RevitState.InvokeGlyphRevitChangedEvent(added, modified, deleted);
        }

        private void RegisterTriggers()
        {
            UpdaterId updaterId = this.GetUpdaterId();

            // Watch element additions for every built-in category the current version accepts
            foreach (BuiltInCategory builtInCategory in Enum.GetValues(typeof(BuiltInCategory)))
            {
                // The enum can include categories the running Revit version rejects. Each one is
                // tried separately so one rejection doesn't stop the rest.
                try
                {
                    ElementFilter filterAddition = new ElementCategoryFilter(builtInCategory);
                    UpdaterRegistry.AddTrigger(updaterId, filterAddition, Element.GetChangeTypeElementAddition());
                }
                catch
                {
                    //intentionally ignore because we don't know the list of acceptable built-in categories in a given version
                }
            }

            // Categories you want in the RevitState.TrackedCategories list.
            foreach (BuiltInCategory BIC in RevitState.TrackedCategories)
            {
                // Not guarded like the loop above. An exception here ends RegisterUpdater's try
                // and skips all remaining triggers.
                ElementFilter filter = new ElementCategoryFilter(BIC);
                UpdaterRegistry.AddTrigger(updaterId, filter, Element.GetChangeTypeElementAddition());
                UpdaterRegistry.AddTrigger(updaterId, filter, Element.GetChangeTypeElementDeletion());
                // GetChangeTypeAny adds modifications on top of addition and deletion.
                UpdaterRegistry.AddTrigger(updaterId, filter, Element.GetChangeTypeAny());
            }

            //Watch Sheet Series/View Family Name changes
            ElementFilter viewFamilyTypeFilter = new ElementClassFilter(typeof(ViewFamilyType));
            // Covers changes to view family types, such as renaming a sheet series.
            UpdaterRegistry.AddTrigger(updaterId, viewFamilyTypeFilter, Element.GetChangeTypeElementAddition());
            UpdaterRegistry.AddTrigger(updaterId, viewFamilyTypeFilter, Element.GetChangeTypeElementDeletion());
            UpdaterRegistry.AddTrigger(updaterId, viewFamilyTypeFilter, Element.GetChangeTypeAny());

            //Watch Dimension Style changes, new items and deletions
            ElementFilter dimensionStyleFilter = new ElementClassFilter(typeof(DimensionType));
            UpdaterRegistry.AddTrigger(updaterId, dimensionStyleFilter, Element.GetChangeTypeElementAddition());
            UpdaterRegistry.AddTrigger(updaterId, dimensionStyleFilter, Element.GetChangeTypeElementDeletion());
            UpdaterRegistry.AddTrigger(updaterId, dimensionStyleFilter, Element.GetChangeTypeAny());
        }

        private void RegisterUpdater()
        {
            // Exceptions are swallowed. A failed registration leaves the updater unregistered, so
            // a later InitializeUpdater tries again. A failure in RegisterTriggers leaves it
            // registered with partial triggers and no retry.
            try
            {
                //This statement interacts with the Updater framework by requesting its registration.
                //The second argument is Boolean and indicates whether the external updater is optional. 
                //In this case, setting it to true means the updater can be optional and may not work
                UpdaterRegistry.RegisterUpdater(this, true);
                // Triggers need a registered updater, so they are added only after
                // RegisterUpdater.
                RegisterTriggers();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Every call builds a new instance, but only the first registered one receives Execute
        /// calls. All instances share the UpdaterId, so Enable and Disable act on the same
        /// registration.
        /// </summary>
        public static GlyphUpdater InitializeUpdater(AddInId id)
        {
            GlyphUpdater updater = new GlyphUpdater(id);
            bool exists = UpdaterRegistry.IsUpdaterRegistered(updater.updaterId);
            if (!exists)
            {
                updater.RegisterUpdater();
            }
            return updater;
        }
    }
}
