using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Core.State.Events;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.Revit.Views;
using RalveZo.Glyph.UI.ViewModel.State;
using RalveZo.Glyph.UI.Web2.Models;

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

        private void DeleteElementFromRegistry(int elementId)
        {
            if (!elementRegistry.TryGetValue(elementId, out var entry)) return;
            entry.TargetItem.Remove(entry.SourceItem);
            elementRegistry.Remove(elementId);
        }

        /// <summary>A Glyph window has opened: the updater reports Revit's changes, and they keep the registered lists current.</summary>
        public void SubscribeToEventsAndUpdater()
        {
            RevitState.RevitChangedEvent -= RevitState_RevitChangedEvent;
            RevitState.RevitChangedEvent += RevitState_RevitChangedEvent;
            RevitState.Updater?.EnableUpdater();
        }

        /// <summary>The UI has closed: the updater that reports Revit's changes is switched off.</summary>
        public void UnsubscribeFromEventsAndUpdater()
        {
            RevitState.RevitChangedEvent -= RevitState_RevitChangedEvent;
            RevitState.Updater?.DisableUpdater();
        }

        /// <summary>
        /// Deleted elements leave their lists, changed ones are built again in theirs, added ones join the list of their category;
        /// then the page gets the new state.
        /// </summary>
        private void RevitState_RevitChangedEvent(object sender, GlyphRevitChangedEventArgs args)
        {
            var state = RevitStateViewModel.Instance;
            // (a change can be reported twice, by the updater and by DocumentChanged: an entry is replaced, never doubled)
            foreach (var id in args.DeletedElementIds.Concat(args.ModifiedElementIds).Concat(args.AddedElementIds))
                DeleteElementFromRegistry(id);
            foreach (var change in RevitViewModelBuilder.BuildElementViewModelsForStateChange(args.AddedElementIds, args.ModifiedElementIds))
            {
                foreach (var element in change.AddedElements.Concat(change.ModifiedElements))
                {
                    var targetList = TargetList(state, change.CategoryId, element);
                    if (targetList != null) AddElementToListAndRegistry(element, targetList);
                }
            }
            RevitBlazorRevitSide.SendToPage(new PostMessage(RevitToBlazorFunctions.SetRevitState.ToString(), JsonConvert.SerializeObject(state)));
        }

        private static ObservableCollection<ElementViewModel> TargetList(RevitStateViewModel state, int categoryId, ElementViewModel element)
        {
            if (categoryId == EnumToIntConverter.LevelCategoryEnum) return state.Levels;
            if (categoryId == EnumToIntConverter.ScopeBoxCategoryEnum) return state.ScopeBoxes;
            if (categoryId == EnumToIntConverter.RoomCategoryEnum) return state.Rooms;
            if (categoryId == EnumToIntConverter.ViewCategoryEnum)
                return element is ViewTemplateViewModel ? state.ViewTemplates : element is RevitLegendViewModel ? state.Legends : state.Views;
            if (categoryId == EnumToIntConverter.SchedulesCategoryEnum) return state.Schedules;
            if (categoryId == EnumToIntConverter.SheetCategoryEnum) return state.Sheets;
            if (categoryId == EnumToIntConverter.TitleBlockCategoryEnum) return state.TitleBlocks;
            if (categoryId == EnumToIntConverter.DimensionCategoryEnum) return state.DimensionTypes;
            if (categoryId == EnumToIntConverter.ViewFamilyTypeEnum) return state.ViewFamilyTypes;
            if (categoryId == EnumToIntConverter.PhaseCategoryEnum) return state.Phases;
            if (categoryId == EnumToIntConverter.ViewportTypeEnum) return state.ViewportTypes;
            return null;
        }
    }
}
