/*
 * A level entry that adds an elevation, fixed at construction, to the base element data.
 */
using System;

namespace RalveZo.Glyph.UI.ViewModels.Revit.Elements
{
    public class LevelViewModel : ElementViewModel
    {
        #region Properties, Indexers

        public double Elevation { get; }

        #endregion Properties, Indexers

        #region Constructors


        /// <summary>
        /// Obsolete without a message or error flag, so callers still compile but get a warning;
        /// note that the base takes uniqueId before the name, the reverse of this signature.
        /// </summary>
        [Obsolete]
        public LevelViewModel(int elementId, string elementName, double elevation, string uniqueId)
            : base(elementId, uniqueId, elementName)
        {
            Elevation = elevation;
        }

        #endregion Constructors
    }
}
