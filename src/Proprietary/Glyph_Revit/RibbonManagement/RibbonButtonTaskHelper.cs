/*
 * Returns the unique ids of the elements that an ElementSelectionList selects. With no filter set,
 * it takes every model element from FilterElementsHelper.GetAllModelElements. With a filter set,
 * it rebuilds that set through a FilterSetViewModel and writes the rebuilt set back onto the list,
 * changing the caller's object. It then lets FilterElementsHelper filter by the updated list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Selection;
using RalveZo.Glyph.Revit.Commands;
using RalveZo.Glyph.Revit.Revit.RevitBlazorConnectors;
using RalveZo.Glyph.UI.ViewModel.Filters;
using RalveZo.Glyph.UI.Web2.Models;
using RalveZo.Glyph.UI.Web2.Pages;

namespace RalveZo.Glyph.Revit.RibbonManagement;

public class RibbonButtonTaskHelper
{
 
    public static List<string> GetElementsBasedOnGlyphFilterSet(ElementSelectionList list)
    {
        var catId = list.CategoryId;
        var filterSet = list.FilterSet;
        if (filterSet == null)
        {
            var allElementDataViewModels = FilterElementsHelper.GetAllModelElements(list);
            
            
            // The Item2 element groups of each result are flattened into one list, and duplicates
            // across groups are not removed.
            return allElementDataViewModels.SelectMany(x=>x.Item2).Select(x=>x.UniqueId).ToList();
        }

        // Each filter is re-added through the view model and read back from its current state.
        // ParameterName becomes null when CurrentParameter is null. OfType keeps only single
        // filters, so any nested filter sets in FilterOrFilterSets are not carried over.
        // TrueForAll is taken from the view model, not from the original set.
        var tempFilterViewModel = new FilterSetViewModel(catId, false);
        foreach (var f in filterSet.Filters)
        {
            tempFilterViewModel.AddFilter(catId, f.ParameterName, f.Evaluator, f.Input);
        }

        GlyphFilterSet existingSelection = new GlyphFilterSet
        {
            TrueForAll = tempFilterViewModel.TrueForAll,
            Filters =
                tempFilterViewModel.FilterOrFilterSets.OfType<FilterViewModel>().Select(f => new GlyphFilter
                    {
                        CategoryId = f.Category,
                        Evaluator = f.CurrentFilterEval,
                        ParameterName = f.CurrentParameter?.ParameterName,
                        Input = f.CurrentUserInput
                    })
                    .ToList(),
            Category = catId
        };
        // The rebuilt set must be on the list before the next call, because
        // GetFilterElementsBasedOnElementSelectionList reads the filters from the list itself.
        list.FilterSet = existingSelection;
        
        var filteredElements =
            FilterElementsHelper.GetFilterElementsBasedOnElementSelectionList(
                list);
        
        return filteredElements.Select(e=>e.UniqueId).ToList();
    }


}
