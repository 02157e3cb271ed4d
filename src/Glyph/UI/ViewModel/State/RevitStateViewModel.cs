/*
 * Rebuilds the shared inventory view model from a GlyphItemList, maps a category integer to its
 * name through the supported-category list, and checks whether the stored RevitVersion string is
 * an integer below 2022.
 */
using RalveZo.Glyph.Model.Dimensions;
using RalveZo.Glyph.Model.Task;
using System;
using System.Linq;

namespace RalveZo.Glyph.UI.ViewModel.State
{
    public sealed partial class RevitStateViewModel : BaseViewModel
    {
        /// <summary>
        /// Clear ItemInventoryControlViewModel and repopulate GlyphItems.
        /// </summary>
        public void UpdateGlyphItemList(GlyphItemList glyphItemList)
        {
            ItemInventoryControlViewModel.Instance.ClearItems();
            foreach (GlyphBundle bundle in glyphItemList.Bundles)
            {
                // Each bundle is added inside its own try, so an exception from one bundle is
                // discarded and the loop moves on; no error reaches the caller.
                try
                {
                    ItemInventoryControlViewModel.Instance.AddGlyphBundle(bundle, true);
                }
                catch (Exception)
                {
                }
            }
            // Tasks are added only after every bundle has been attempted.
            foreach (GlyphTask task in glyphItemList.Tasks)
            {
                try
                {
                    ItemInventoryControlViewModel.Instance.AddGlyphTask(task);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Returns Category name from its integer value
        /// </summary>
        public static string GetNameFromIntCategory(int categoryInt)
        {
            (string, int) keyValuePair = GlyphDimensions.SupportedCategoriesIntegers
                .FirstOrDefault(kvp => kvp.Item2 == categoryInt);
            // FirstOrDefault yields (null, 0) when nothing matches, so that pair returns ""
            // instead; for example, a category with a name and value 0 still passes.
            if (keyValuePair.Item1 != null || keyValuePair.Item2 != 0) return keyValuePair.Item1;
            return "";
        }

        public static bool IsRevitVersionLessThan2022()
        {
            // An empty, missing or non-integer version such as "2021.1" returns false; "2021"
            // parses and returns true.
            if (String.IsNullOrEmpty(Instance.RevitVersion)) return false;
            if (int.TryParse(Instance.RevitVersion, out int revitVersion))
            {
                return revitVersion < 2022;
            }
            return false;
        }
    }
}
