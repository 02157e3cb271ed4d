using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Glyph.Core.Filters;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Selection;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.State;
using RalveZo.Revit.Elements;

namespace RalveZo.Glyph.Revit.Revit.RevitBlazorConnectors
{
    /// <summary>
    /// Turns an ElementSelectionList into ElementViewModels from the current document and any
    /// selected linked models, applying the selection's filter set to each document separately.
    /// </summary>
    public class FilterElementsHelper
    {
        /// <summary>
        /// Returns a list of FilterElement based on an ElementSelection 
        /// </summary>
        /// <param name="elementSelectionList"></param>
        /// <returns></returns>
        public static List<ElementViewModel> GetFilterElementsBasedOnElementSelectionList(ElementSelectionList elementSelectionList)
        {
            // Current-document entries arrive here already filtered by GetAllModelElements, while
            // linked-model entries are filtered only by the loop below.
            var allElements = GetAllModelElements(elementSelectionList);

            // Lets store all FilteredElements in this list.
            var filteredElements = new List<ElementViewModel>();

            // Loop all Elements and apply given filters 
            foreach (var (doc, elementViewModels) in allElements)
            {
                var filteredElementsFromDoc = ReturnFilteredElements(doc, elementViewModels, elementSelectionList.FilterSet);
                filteredElements.AddRange(filteredElementsFromDoc);
            }

            return filteredElements;
        }


        /// <summary>
        /// Returns a list of tuples (Document, List of AllElementsOfCategory)
        /// </summary>
        /// <param name="elementSelectionList"></param>
        public static List<(Document, List<ElementViewModel>)> GetAllModelElements(ElementSelectionList elementSelectionList)
        {
            var allElements = new List<(Document, List<ElementViewModel>)>();

            // A null or empty id stands for the current document. Every other id adds one tuple
            // only when it resolves to a loaded linked model, so the result can be shorter than
            // RevitModelsSelected, and it is empty when nothing is selected.
            foreach (var linkedModelId in elementSelectionList.RevitModelsSelected)
            {
                // If RevitModelsSelected doesn't have a model inside it, it means the user 
                // wants to grab all the elements from the current document.
                if (string.IsNullOrEmpty(linkedModelId))
                {
                    // For ReturnFilteredElementsBasedOnNewlyCreatedElements() We need the FilterSet to Include the Category
                    elementSelectionList.FilterSet.Category = elementSelectionList.CategoryId;

                    var allCategoryElements = RevitViewModelBuilder.BuildElementViewModelsFromCurrentDocument(elementSelectionList.CategoryId).ToList();
                    var filteredElementsInDoc = ReturnFilteredElements(RevitState.Document, allCategoryElements,
                        elementSelectionList.FilterSet).ToList();
                    allElements.Add((RevitState.Document, filteredElementsInDoc));
                    continue;
                }

                // Grab RevitModel using an element id as a string 
                var revitModel = RevitStateViewModel.Instance.RevitModelsInDocument
                    .FirstOrDefault(x => x.UniqueId.Equals(linkedModelId));

                // Ids that match no model in the document are skipped without an error.
                if (revitModel is null) continue;

                // Get all Elements from Linked Model 
                (Document? linkedDoc, List<LinkedElementViewModel>? linkedElementsInDoc) = ElementFilterSelection.GetLinkedModelElements(RevitState.Document, revitModel.ElementName, elementSelectionList.CategoryId);

                if (linkedDoc is null) continue;

                // LinkedElementViewModel items are upcast so that linked and current-document
                // lists share one tuple type.
                allElements.Add((linkedDoc, linkedElementsInDoc.Select(x => (ElementViewModel)x).ToList()));
            }

            return allElements;
        }

        /// <summary>
        /// Will filter elements if the GlyphFilterSet contains Filters.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="allElementsOfCategory"></param>
        /// <param name="glyphFilterSet"></param>
        /// <returns></returns>
        public static IEnumerable<ElementViewModel> ReturnFilteredElements(Document doc, List<ElementViewModel> allElementsOfCategory,
            GlyphFilterSet glyphFilterSet)
        {
            // No Filters in Filter Set
            if (!glyphFilterSet.Filters.Any())
            {
                // This returns the input list itself, not a copy.
                return allElementsOfCategory;
            }

            // Elements Passing Filters
            var elementsPassingFilters =
                glyphFilterSet.TrueForAll
                    ? new List<ElementViewModel>(allElementsOfCategory)
                    : new List<ElementViewModel>();

            // Filter Revit Items Based on Filter
            foreach (var filter in glyphFilterSet.Filters)
            {
                // We don't want to add a null-ref exception if input filter is null
                if (filter.Input is null)
                    filter.Input = "";

                var allParameterValues = Filter.GetAllParameterValues(doc, filter.CategoryId, filter.ParameterName);
                var allParameterInstances = allParameterValues.parameters;
                var typeParameters = allParameterValues.typeParameters;
                var fieldNames = allParameterValues.fieldNames;

                if (glyphFilterSet.TrueForAll)
                {
                    elementsPassingFilters = FilterElements(doc, elementsPassingFilters, filter, allParameterInstances, typeParameters).ToList();
                    continue;
                }

                // In OR mode each filter runs against the full category list, not the narrowed
                // one. Contains and Except use ElementViewModel equality, and FilterElements
                // builds new instances, so duplicates are dropped only as far as that equality
                // allows.
                var elementsPassingFilter =
                    FilterElements(doc, allElementsOfCategory, filter, allParameterInstances, typeParameters).Where(e => !elementsPassingFilters.Contains(e)).ToList();
                // elementsPassingFilter is a List of all Unique Items that pass filter
                elementsPassingFilters.AddRange(elementsPassingFilter.Except(elementsPassingFilters));
            }

            return elementsPassingFilters;
        }

        /// <summary>
        /// Uses a filter to filter elements, allParameterInstances and typeParameters should be the list of parameters of Type and Ordinary that can match with filter
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="glyphFilter"></param>
        /// <param name="possibleParameters"></param>
        /// <param name="possibleTypeParameters"></param>
        /// <returns></returns>
        public static List<ElementViewModel> FilterElements(Document doc, List<ElementViewModel> elements, GlyphFilter glyphFilter,
            List<Parameter> possibleParameters, List<Parameter> possibleTypeParameters)
        {
            var tempElements = new List<Element>();

            if (doc.IsLinked)
            {
                var tempLinkedElements = new List<Element>();

                foreach (var element in elements)
                {
                    // Skip missing entries, earlier filter passes may return plain ElementViewModels
                    if (element is null) continue;

                    // UniqueId returns string containing the Id of the linked Element and the Link Instance Id
                    var uniqueIdProperties = element.UniqueId.Split('@');

                    // First Element contains the id of the linked Element
                    var revitElement = doc.GetElement(uniqueIdProperties.FirstOrDefault());
                    if (revitElement is null) continue;

                    tempLinkedElements.Add(revitElement);
                }

                var tempTempLinkElements = tempLinkedElements.Where(e => e is not null).ToList();
                tempElements = Filter.FilterElements(tempTempLinkElements, glyphFilter.ParameterName, (string)glyphFilter.Input,
                    glyphFilter.Evaluator, possibleTypeParameters, possibleParameters).ToList();
            }

            else
            {
                // Filter Elements if the Collector query passed
                tempElements = Filter.FilterElements(
                    elements.Select(e => doc.GetElement(e.UniqueId)).Where(e => e is not null).ToList(), glyphFilter.ParameterName,
                    (string)glyphFilter.Input, glyphFilter.Evaluator, possibleTypeParameters, possibleParameters).ToList();
            }

            var filteredElements = new List<ElementViewModel>();

            // loop and populate filtered elements if element was not filtered out
            foreach (var element in tempElements)
            {
                // ViewSheet derives from View, so the sheet check has to stay above the View check
                // or sheets would be handled as plain views.
                if (element is Room room)
                {
                    if (doc.IsLinked)
                    {
                        // Linked rooms get "@<doc title>" appended to both name and UniqueId, so
                        // "abc@Arch" can later be split back into its element id. Current-document
                        // rooms keep the bare UniqueId.
                        filteredElements.Add(new RoomViewModel(doc.Title, room.Id.GetElementIdInteger(),
                            $"{room.Number} - {room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString()}@{doc.Title}", room.Number,
                            $"{element.UniqueId}@{doc.Title}"));
                        continue;
                    }

                    filteredElements.Add(new ElementViewModel(doc.Title, room.Id.GetElementIdInteger(),
                        room.UniqueId, $"{room.Number} - {room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString()}")
                    );

                    continue;
                }

                if (element is ViewSheet sheet)
                {
                    filteredElements.Add(new ElementViewModel(doc.Title, sheet.Id.GetElementIdInteger(),
                        sheet.UniqueId, sheet.Title)
                    );
                    continue;
                }

                if (element is View view)
                {
                    filteredElements.Add(new ElementViewModel(doc.Title, view.Id.GetElementIdInteger(),
                        view.UniqueId, view.Title)
                    );
                    continue;
                }

                if (element is Level linkedLevel)
                {
                    if (doc.IsLinked)
                    {
                        // Linked levels use the same "@<doc title>" suffix as linked rooms and
                        // carry their project elevation.
                        filteredElements.Add(new LevelViewModel(doc.Title, linkedLevel.Id.GetElementIdInteger(),
                            $"{linkedLevel.Name}@{doc.Title}", linkedLevel.ProjectElevation, $"{element.UniqueId}@{doc.Title}"));
                        continue;
                    }

                    filteredElements.Add(new ElementViewModel(doc.Title, element.Id.GetElementIdInteger(),
                        element.UniqueId, element.Name)
                    );

                    continue;
                }

                filteredElements.Add(new ElementViewModel(doc.Title, element.Id.GetElementIdInteger(),
                    element.UniqueId, element.Name)
                );
            }

            return filteredElements;
        }


        /// <summary>
        /// List of Element Unique Ids represent the elements just grabbed 
        /// from the Current Document.
        /// </summary>
        /// <param name="uniqueIds"></param>
        /// <param name="glyphFilterSet"></param>
        /// <returns></returns>
        public static IEnumerable<ElementViewModel> ReturnFilteredElementsBasedOnNewlyCreatedElements(List<string> uniqueIds,
            GlyphFilterSet glyphFilterSet)
        {
            // This depends on glyphFilterSet.Category being set, which GetAllModelElements does
            // for current-document selections. Only elements whose UniqueId appears in uniqueIds
            // are kept.
            var newElements = RevitViewModelBuilder
                .BuildElementViewModelsFromCurrentDocument(glyphFilterSet.Category)
                .Where(x => uniqueIds.Contains(x.UniqueId)).ToList();

            if (!glyphFilterSet.Filters.Any())
            {
                return newElements;
            }

            // This uses the same AND/OR logic as ReturnFilteredElements, but always against the
            // current document.
            var elementsPassingFilters =
                glyphFilterSet.TrueForAll
                    ? new List<ElementViewModel>(newElements)
                    : new List<ElementViewModel>();

            // Filter Revit Items Based on Filter
            foreach (var filter in glyphFilterSet.Filters)
            {
                var allParameterValues = Filter.GetAllParameterValues(RevitState.Document, filter.CategoryId, filter.ParameterName);
                var allParameterInstances = allParameterValues.parameters;
                var typeParameters = allParameterValues.typeParameters;
                var fieldNames = allParameterValues.fieldNames;

                if (glyphFilterSet.TrueForAll)
                {
                    elementsPassingFilters = FilterElements(RevitState.Document, elementsPassingFilters, filter, allParameterInstances, typeParameters)
                        .ToList();
                    continue;
                }

                var elementsPassingFilter = FilterElements(RevitState.Document, newElements, filter, allParameterInstances, typeParameters)
                    .Where(e => !elementsPassingFilters.Contains(e)).ToList();
                // elementsPassingFilter is a List of all Unique Items that pass filter
                elementsPassingFilters.AddRange(elementsPassingFilter.Except(elementsPassingFilters));
            }

            return elementsPassingFilters;
        }
    }
}
