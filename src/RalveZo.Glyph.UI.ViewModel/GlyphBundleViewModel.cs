using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Task;
using RalveZo.Glyph.UI.ViewModel.Selection;

namespace RalveZo.Glyph.UI.ViewModel
{
    /// <summary>
    /// A bundle as the UI shows it: its tasks' view models, in order.
    /// </summary>
    public class GlyphBundleViewModel : GlyphItemViewModel
    {
        public GlyphBundleViewModel(GlyphBundle bundle, List<GlyphTaskViewModel> taskViewModels)
        {
            Bundle = bundle;
            Name = bundle.Name;
            Description = bundle.Description;
            TabHost = bundle.TabHost;
            Action = ItemAction.Bundle;
            TaskViewModels = new ObservableCollection<GlyphTaskViewModel>(taskViewModels);
        }

        public GlyphBundle Bundle { get; }
        public ObservableCollection<GlyphTaskViewModel> TaskViewModels { get; }

        /// <summary>In a bundle, every task after the first takes its elements from the task before.</summary>
        public void SetElementSelectionOptionSetting()
        {
            foreach (var list in TaskViewModels.Skip(1).SelectMany(t => t.SelectableElementsLists.OfType<ElementViewModelSelectionList>()))
                list.ElementSelectionOptionSelected = ElementSelectionOption.ElementsPreviousTask;
        }
    }
}
