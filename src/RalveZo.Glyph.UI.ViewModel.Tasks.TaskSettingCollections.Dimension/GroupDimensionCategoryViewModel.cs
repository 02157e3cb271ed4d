/*
 * Holds one dimension group's editable state: its name, its category view models, how those are
 * combined, a group-wide option, the spacing between layers and the composer's ordered options.
 * The constructor sets only the name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Dimension
{
    public partial class GroupDimensionCategoryViewModel
    {
        public GroupDimensionCategoryViewModel(string groupName)
        {
            GroupName = groupName;
        }

        public string GroupName { get; set; }
        /// <summary>
        /// Get-only, so callers fill this one collection rather than replacing it.
        /// </summary>
        public ObservableCollection<DimensionCategoryViewModel> DimensionCategories { get; } = new ObservableCollection<DimensionCategoryViewModel>();
        public DimensionGroupingStrategy CombineStrategy { get; set; }
        public DimensionGroupOption GlobalDimensionGroupOption { get; set; }
        public double OffsetBetweenLayers { get; set; }
        /// <summary>The options of the group's categories, in the order a composer group stacks them.</summary>
        public List<SortableDimensionOptionWrapperViewModel> ComposerDimensionOptions { get; set; } = new List<SortableDimensionOptionWrapperViewModel>();
    }
}
