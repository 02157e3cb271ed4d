/*
 * Base for Revit dynamic updaters. Subclasses supply the id, name and Execute body, while this
 * class fixes the change priority to GridsLevelsReferencePlanes and copies the id sets from
 * UpdaterData into fresh lists.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using IUpdater = Autodesk.Revit.DB.IUpdater;

namespace RalveZo.Revit.Application
{
    public abstract class EvolveUpdater : IUpdater
    {
        public abstract UpdaterId UpdaterId { get; }

        public abstract void Execute(UpdaterData data);

        public abstract string GetUpdaterName();

        public UpdaterId GetUpdaterId()
        {
            return UpdaterId;
        }

        public ChangePriority GetChangePriority()
        {
            return ChangePriority.GridsLevelsReferencePlanes;
        }

        public virtual string GetAdditionalInformation()
        {
            // Appends a fixed vendor suffix to the updater name, and subclasses may override this.
            return GetUpdaterName() + ", Sample Vendor, LLC - www.vendor.example";
        }

        /// <summary>
        /// Ids are concatenated in the order added, deleted, modified, and an id reported in more
        /// than one set appears more than once.
        /// </summary>
        protected IList<ElementId> GetAnyChangedElementIds(UpdaterData data)
        {
            List<ElementId> modIds = new List<ElementId>();
            modIds.AddRange(data.GetAddedElementIds());
            modIds.AddRange(data.GetDeletedElementIds());
            modIds.AddRange(data.GetModifiedElementIds());

            return modIds;
        }

        /// <summary>
        /// This helper and the two below each copy one set into a new List, so callers can change
        /// the result without touching the collection returned by UpdaterData.
        /// </summary>
        protected IList<ElementId> GetAddedElementIds(UpdaterData data)
        {
            List<ElementId> modIds = new List<ElementId>();
            modIds.AddRange(data.GetAddedElementIds());
            return modIds;
        }

        protected IList<ElementId> GetDeletedElementIds(UpdaterData data)
        {
            List<ElementId> modIds = new List<ElementId>();
            modIds.AddRange(data.GetDeletedElementIds());
            return modIds;
        }

        protected IList<ElementId> GetModifiedElementIds(UpdaterData data)
        {
            List<ElementId> modIds = new List<ElementId>();
            modIds.AddRange(data.GetModifiedElementIds());
            return modIds;
        }

    }
}
