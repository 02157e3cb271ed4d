using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Glyph.Core.State.Events
{
    /// <summary>
    /// Describes the elements changing in Revit.
    /// </summary>
    public class GlyphRevitChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the elements added into the Revit document.
        /// </summary>
        public IList<int> AddedElementIds { get; }

        /// <summary>
        /// Gets the elements modified in the Revit document.
        /// </summary>
        public IList<int> ModifiedElementIds { get; }

        /// <summary>
        /// Gets the elements deleted in the Revit document.
        /// </summary>
        public IList<int> DeletedElementIds { get; }

        /// <summary>
        /// Initializes a new instance of a GlyphRevitChangedEventArgs with the specified parameter.
        /// </summary>
        /// <param name="addedElementIds">
        /// The list of added element ids.
        /// </param>
        /// <param name="modifiedElementIds">
        /// The list of modified element ids.
        /// </param>
        /// <param name="deletedElementIds">
        /// The list of deleted element ids.
        /// </param>
        public GlyphRevitChangedEventArgs(IEnumerable<int> addedElementIds, IEnumerable<int> modifiedElementIds, IEnumerable<int> deletedElementIds)
        {
            // ToList copies each sequence now, so deferred queries are run here and later changes
            // to the sources don't show. A null sequence throws ArgumentNullException.
            AddedElementIds = addedElementIds.ToList();
            ModifiedElementIds = modifiedElementIds.ToList();
            DeletedElementIds = deletedElementIds.ToList();
        }
    }
}
