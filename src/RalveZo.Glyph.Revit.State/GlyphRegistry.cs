using System.Collections.Generic;
using System.Collections.ObjectModel;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.Revit.State
{
    /// <summary>
    /// Which UI list holds the view model of each Revit element (by element id), so that a change in Revit reaches its list.
    /// </summary>
    public class GlyphRegistry
    {
        public static GlyphRegistry Instance { get; } = new GlyphRegistry();

        public Dictionary<int, (ElementViewModel SourceItem, ObservableCollection<ElementViewModel> TargetItem)> elementRegistry =
            new Dictionary<int, (ElementViewModel SourceItem, ObservableCollection<ElementViewModel> TargetItem)>();

        public void AddElementToListAndRegistry(ElementViewModel element, ObservableCollection<ElementViewModel> targetList)
        {
            targetList.Add(element);
            if (!elementRegistry.ContainsKey(element.ElementId))
                elementRegistry.Add(element.ElementId, (element, targetList));
        }

        /// <summary>The UI has closed: the updater that reports Revit's changes is switched off.</summary>
        public void UnsubscribeFromEventsAndUpdater() => RevitState.Updater?.DisableUpdater();
    }
}
