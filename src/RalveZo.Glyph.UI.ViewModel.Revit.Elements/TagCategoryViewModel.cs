/*
 * Describes one tag category: the tag types it offers, and how tags are placed on the elements of
 * the category it tags. Placement covers leaders, elbows, offsets, collision avoidance and
 * grouping.
 */
using System.Collections.ObjectModel;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    /// <summary>
    /// A tag category with its tag types, and how the tags of its elements are placed.
    /// </summary>
    public partial class TagCategoryViewModel
    {
        /// <summary>
        /// The name and id go to the base constructor in that order, and the name is also kept in
        /// CategoryName.
        /// </summary>
        public TagCategoryViewModel(int elementId, string categoryName, int categoryIdBeingTagged, ObservableCollection<ElementViewModel> familySymbolsInCategory)
            : base(categoryName, elementId)
        {
            CategoryName = categoryName;
            CategoryIdBeingTagged = categoryIdBeingTagged;
            // A null list becomes an empty one, so code reading FamilySymbolsInCategory needs no
            // null check.
            FamilySymbolsInCategory = familySymbolsInCategory ?? new ObservableCollection<ElementViewModel>();
        }

        public string CategoryName { get; set; }
        /// <summary>The category of the elements that the tags of this category tag.</summary>
        public int CategoryIdBeingTagged { get; set; }
        public ObservableCollection<ElementViewModel> FamilySymbolsInCategory { get; set; }
        /// <summary>
        /// Left null by the constructor until a tag type is picked.
        /// </summary>
        public ElementViewModel FamilySymbolSelected { get; set; }
        public bool Leader { get; set; }
        public bool UseAnnotationCollision { get; set; }
        public double Offset { get; set; }
        public double MaxOffsetFromElement { get; set; }
        public TagLeaderCondition TagEndCondition { get; set; }
        public TagOrientation TagOrientation { get; set; }
        public bool UseCustomElbowCondition { get; set; }
        public ElbowOrientation ElbowOrientation { get; set; }
        public double ElbowOffset { get; set; }
        /// <summary>
        /// Works with GroupProximity, the distance used when tags are grouped.
        /// </summary>
        public TagGroupingStrategy TagGroupingStrategy { get; set; }
        public double GroupProximity { get; set; }
    }
}
