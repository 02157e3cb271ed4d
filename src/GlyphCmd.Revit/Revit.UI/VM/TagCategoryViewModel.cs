/*
 * Holds tagging settings for one category: the tag family symbol chosen from a supplied list,
 * offsets, leader and annotation-collision flags, and whether the settings panel is shown. Name
 * and element id go to the CategoryViewModel base, while CategoryIdBeingTagged keeps the id of the
 * category whose elements receive the tags. The constructor sets an offset of 1, no leader and
 * collision on, and the maximum offset starts at 3 from its field initializer.
 */
using RalveZo.Glyph.Core.LanguageConverter;
using System.Collections.ObjectModel;

namespace RalveZo.Glyph.UI.ViewModels.Revit.Elements
{
    public class TagCategoryViewModel : CategoryViewModel
    {
        #region Properties, Indexers

        public string CategoryName { get; }
        public int CategoryIdBeingTagged { get; }
        #endregion Properties, Indexers

        #region Fields

        private ElementViewModel _symbolSelected;
        /// <summary>
        /// Set by the field initializer before the constructor body runs, so it holds 3 without
        /// ever raising a notice.
        /// </summary>
        private double _maxOffsetFromElem = 3;
        private double _offset;
        private bool _hasLeader;
        private bool _useAnnColWhenTag;
        private bool _areSettingsVisible;

        #endregion Fields

        #region Getters/Setters

        /// <summary>
        /// Any ElementViewModel is accepted; the setter does not check it against
        /// FamilySymbolsInCategory.
        /// </summary>
        public ElementViewModel FamilySymbolSelected
        {
            get { return _symbolSelected; }
            set
            {
                if (Equals(_symbolSelected, value)) return;
                _symbolSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The caller's collection is stored as given, so items the caller adds or removes later
        /// show up here.
        /// </summary>
        public ObservableCollection<ElementViewModel> FamilySymbolsInCategory { get; }

        public double MaxOffsetFromElement
        {
            get { return _maxOffsetFromElem; }

            set
            {
                // The exact double comparison treats even a tiny rounding difference as a change
                // and raises a notice.
                if (_maxOffsetFromElem == value) return;
                _maxOffsetFromElem = value;
                OnPropertyChanged();
            }
        }

        public double Offset
        {
            get { return _offset; }
            set
            {
                if (_offset == value) return;
                _offset = value;
                OnPropertyChanged();
            }
        }

        public bool Leader
        {
            get { return _hasLeader; }
            set
            {
                if (_hasLeader == value) return;
                _hasLeader = value;
                OnPropertyChanged();
            }
        }

        public bool UseAnnotationCollision
        {
            get { return _useAnnColWhenTag; }
            set
            {
                if (_useAnnColWhenTag == value) return;
                _useAnnColWhenTag = value;
                OnPropertyChanged();
            }
        }

        public bool AreSettingsVisible
        {
            get { return _areSettingsVisible; }
            set
            {
                if (_areSettingsVisible == value) return;
                _areSettingsVisible = value;
                OnPropertyChanged();
            }
        }

        #endregion Getters/Setters
        #region Constructors
        public TagCategoryViewModel(int elementId,
            string elementName,
            int categoryBeingTagged,
            ObservableCollection<ElementViewModel> tagSymbols)
            : base(elementName, elementId)
        {
            CategoryName = elementName;
            CategoryIdBeingTagged = categoryBeingTagged;
            FamilySymbolsInCategory = tagSymbols;
            // Going from 0 to 1 raises a notice and so does turning collision on, but setting
            // Leader to false raises none because the field is already false.
            Offset = 1;
            Leader = false;
            UseAnnotationCollision = true;
        }
        #endregion Constructors

        public override string ToString()
        {
            return ElementName;
        }
    }
}
