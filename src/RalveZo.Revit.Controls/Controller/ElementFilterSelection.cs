/*
 * Cuts a list of selected element UniqueIds down to one representative per family, type, wall
 * geometry or Mark value, and gathers the elements of one category from an open linked document.
 * UniqueElementSelectionFilters resolves the ids against RevitState.Document and picks a private
 * filter by the UniqueElementSelection value. Each filter walks the elements in order, keeps the
 * first element whose key is new, and returns every resolved id when it kept nothing.
 * GetLinkedModelElements stands apart: it finds an open document by title and wraps that
 * document's elements in view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Extensions;

namespace RalveZo.Glyph.Revit.Convert.UI
{
    public static class ElementFilterSelection
    {
        public static List<string> UniqueElementSelectionFilters(List<string> elementsSelected, UniqueElementSelection specialFilter)
        {
            // An empty list or a single id has nothing to deduplicate, so it comes back as the
            // same list instance.
            if (!elementsSelected.Any() || elementsSelected.Count == 1)
                return elementsSelected;

            // Ids that do not resolve in the active document are dropped here, so any filter below
            // returns only resolved ids; if none resolve, the original list is returned untouched.
            List<Element> elementsForProcess = elementsSelected.Select(x => RevitState.Document.GetElement(x)).Where(e => e != null).ToList();

            if (!elementsForProcess.Any()) return elementsSelected;

            if (specialFilter.Equals(UniqueElementSelection.UniqueElementsByFamily))
                return SpecialFilterUniqueFamilies(elementsForProcess);

            if (specialFilter.Equals(UniqueElementSelection.UniqueElementsByType))
                return SpecialFilterUniqueTypes(elementsForProcess);

            if (specialFilter.Equals(UniqueElementSelection.UniqueElementsByGeometry))
                return SpecialFilterUniqueGeometry(elementsForProcess);

            if (specialFilter.Equals(UniqueElementSelection.UniqueElementsByMark))
                return SpecialFilterUniqueMark(elementsForProcess);

            // A filter value with no branch returns the input unchanged, unresolved ids included.
            return elementsSelected;
        }

        private static List<string> SpecialFilterUniqueFamilies(List<Element> elementsSelected)
        {
            var elementsFiltered = new List<string>();
            var uniqueElementsForExport = new List<Element>();

            // The first element fixes the mode. If it is a FamilyInstance, later instances are
            // keyed by their family and any non-instance by its own type. If it is not, every
            // element is keyed by type, so this behaves like the type filter.
            bool isFamilyInstance = elementsSelected.FirstOrDefault() is FamilyInstance;

            foreach (var element in elementsSelected)
            {
                if (isFamilyInstance && element is FamilyInstance)
                {
                    var familySymbol = RevitState.Document.GetElement(element.GetTypeId()) as FamilySymbol;
                    // Only export element with unique families
                    var familyId = familySymbol.Family.UniqueId;
                    // Keys live in a List, so each Contains is a linear scan and the whole pass
                    // grows quadratically with the selection size.
                    if (elementsFiltered.Contains(familyId)) continue;
                    elementsFiltered.Add(familyId);
                    uniqueElementsForExport.Add(element);
                }
                else
                {
                    var elementType = RevitState.Document.GetElement(element.GetTypeId()) as ElementType;
                    // Only export element with unique families
                    var elementTypeId = elementType.UniqueId;
                    if (elementsFiltered.Contains(elementTypeId)) continue;
                    elementsFiltered.Add(elementTypeId);
                    uniqueElementsForExport.Add(element);
                }
            }


            // The fallback returns all resolved elements in their original order.
            if (!uniqueElementsForExport.Any()) return elementsSelected.Select(x => x.UniqueId).ToList();
            
            return uniqueElementsForExport.Select(x => x.UniqueId).ToList();
        }

        private static List<string> SpecialFilterUniqueTypes(List<Element> elementsSelected)
        {
            var elementsFiltered = new List<string>();
            var uniqueElementsForExport = new List<Element>();

            // Both branches below key on the type's UniqueId and differ only in the cast they use.
            bool isFamilyInstance = elementsSelected.FirstOrDefault() is FamilyInstance;

            foreach (var element in elementsSelected)
            {
                if (isFamilyInstance && element is FamilyInstance)
                {
                    var familySymbol = RevitState.Document.GetElement(element.GetTypeId()) as FamilySymbol;
                    // Only export element with unique types
                    var familyId = familySymbol.UniqueId;
                    if (elementsFiltered.Contains(familyId)) continue;
                    elementsFiltered.Add(familyId);
                    uniqueElementsForExport.Add(element);
                }
                else
                {
                    var elementType = RevitState.Document.GetElement(element.GetTypeId()) as ElementType;
                    // Only export element with unique types
                    var elementTypeId = elementType.UniqueId;
                    if (elementsFiltered.Contains(elementTypeId)) continue;
                    elementsFiltered.Add(elementTypeId);
                    uniqueElementsForExport.Add(element);
                }
            }

            if (!uniqueElementsForExport.Any()) return elementsSelected.Select(x => x.UniqueId).ToList();

            return uniqueElementsForExport.Select(x => x.UniqueId).ToList();
        }

        private static List<string> SpecialFilterUniqueMark(List<Element> elementsSelected)
        {
            var elementsFiltered = new List<string>();
            var uniqueElementsForExport = new List<Element>();


            foreach (var element in elementsSelected)
            {
                // One element without a Mark parameter ends filtering at once, and every resolved
                // id is returned, including those already deduplicated.
                var markParam = element.get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
                if (markParam == null)
                    return elementsSelected.Select(x => x.UniqueId).ToList();

                string markValue = markParam.AsString();
                // Elements with blank Marks are always kept and never compared. For Marks "A",
                // "A", "", "B" the result is the first, third and fourth elements.
                if (!string.IsNullOrEmpty(markValue) && !elementsFiltered.Contains(markValue))
                {
                    elementsFiltered.Add(markValue);
                    uniqueElementsForExport.Add(element);
                }
                else if (string.IsNullOrEmpty(markValue))
                {
                    // If the Mark is empty, just add the element to be safe
                    uniqueElementsForExport.Add(element);
                }
            }

            // This fallback only triggers on an empty input list, because each element either adds
            // a Mark or is kept as blank.
            if (!uniqueElementsForExport.Any()) return elementsSelected.Select(x => x.UniqueId).ToList();

            return uniqueElementsForExport.Select(x => x.UniqueId).ToList();
        }

        private static List<string> SpecialFilterUniqueGeometry(List<Element> elementsSelected)
        {
            // Geometry mode depends on the first element. A family instance falls back to type
            // deduplication, a wall in the Walls category uses length and thickness, and anything
            // else returns all resolved ids.
            if (elementsSelected.FirstOrDefault() is FamilyInstance)
                return SpecialFilterUniqueTypes(elementsSelected);

            if (elementsSelected.FirstOrDefault().Category.Id.GetElementIdInteger().Equals((int)BuiltInCategory.OST_Walls))
                return UniqueWallsByGeometry(elementsSelected);

            return elementsSelected.Select(x => x.UniqueId).ToList();
        }

        private static List<string> UniqueWallsByGeometry(List<Element> elementsSelected)
        {
            var elementsFiltered = new List<string>();
            var uniqueElementGeometry = new List<(double, double)>();

            // OfType<Wall> skips elements that are not walls, so they are absent from the result
            // unless the fallback below fires.
            foreach (var element in elementsSelected.OfType<Wall>())
            {
                //Prevent repeated walls from creating new geometry
                if (elementsFiltered.Contains(element.UniqueId)) continue;

                // Walls without a curve-based location, or with a null curve, are skipped and
                // never reach the result.
                if (!(element.Location is LocationCurve locationCurve)) continue;

                var curve = locationCurve.Curve;
                if (curve == null) continue;

                // Values are rounded to one decimal in Revit internal units. Thicknesses of 0.49
                // and 0.52 both become 0.5, so walls of lengths 10.04 and 9.96 with those
                // thicknesses share the key (0.5, 10.0), and only the first is kept.
                var thickness = Math.Round(element.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM).AsDouble(), 1);
                var length = Math.Round(curve.Length, 1);

                // Add to the filter if this combination of values has not occurred yet
                if (uniqueElementGeometry.Contains((thickness, length))) continue;
                uniqueElementGeometry.Add((thickness, length));
                elementsFiltered.Add(element.UniqueId);
            }

            // When no wall qualified, every resolved id is returned instead of an empty list.
            if (!elementsFiltered.Any())
                return elementsSelected.Select(x => x.UniqueId).ToList();

            return elementsFiltered;
        }

        public static (Document, List<LinkedElementViewModel>) GetLinkedModelElements(Document doc, string linkedModelTitle, int categoryId)
        {
            // The search covers every document open in the application, not only links of doc.
            DocumentSet documents = doc.Application.Documents;
            Document linkedDoc = null;

            //Find the linked model matching the passed name
            foreach (Document currentDoc in documents)
            {
                // The given name has ".rvt" removed before comparison against each title, and the
                // first title that matches wins.
                if (currentDoc.Title.Equals(linkedModelTitle.Replace(".rvt", "")))
                {
                    linkedDoc = currentDoc;
                    break;
                }
            }
            
            //Unable to find matching doc, return a null document and an empty list
            if (linkedDoc == null)
                return (null, new List<LinkedElementViewModel>());

            //Get all elements in the linked doc for the categories being exported
            var linkedDocElements =  linkedDoc.NewCollector()
                .OfCategory((BuiltInCategory)categoryId)
                .WhereElementIsNotElementType().ToElements().ToList();

            //Create a list of linked element viewmodels for the vm state
            var linkedElementVMs = new List<LinkedElementViewModel>();
            // Each view model receives the linked element's integer id, an empty string, and a key
            // of the form UniqueId@title. The title used there is the name as passed, so any
            // ".rvt" is kept.
            foreach (var linkedElement in linkedDocElements)
            {
                linkedElementVMs
                    .Add(new LinkedElementViewModel(linkedDoc.Title, linkedElement.Id.GetElementIdInteger(), "", $"{linkedElement.UniqueId}@{linkedModelTitle}", linkedModelTitle));
            }

            // The linked document is returned with the list so callers can resolve the wrapped ids
            // against it.
            return (linkedDoc, linkedElementVMs);
        }
    }
}
