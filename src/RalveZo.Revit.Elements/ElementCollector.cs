using System;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;


namespace RalveZo.Revit.Elements
{
    /// <summary>
    /// Collects all elements of a certain category
    /// </summary>
    public static class ElementCollector
    {
        /// <summary>
        /// Collects all grids in a view or elevation based on Autodesk.Revit.DB FilteredElementCollector
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public static IList<Grid> CollectGridsInView(View view)
        {
            // A collector scoped to view.Id returns only elements visible in that view.
            FilteredElementCollector col = new FilteredElementCollector(view.Document, view.Id);
            ElementCategoryFilter filter = new ElementCategoryFilter(BuiltInCategory.OST_Grids);

            return col.WherePasses(filter).ToElements().OfType<Grid>().ToList();
        }

        /// <summary>
        /// Collects all levels in a view or elevation based on Autodesk.Revit.DB FilteredElementCollector
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public static IList<Level> CollectLevelsInView(View view)
        {
            FilteredElementCollector col = new FilteredElementCollector(view.Document, view.Id);
            ElementCategoryFilter filter = new ElementCategoryFilter(BuiltInCategory.OST_Levels);

            return col.WherePasses(filter).ToElements().OfType<Level>().ToList();
        }

        /// <summary>
        /// Collects all levels in the document based on Autodesk.Revit.DB FilteredElementCollector
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static IList<Level> CollectLevels(Document doc)
        {
            FilteredElementCollector col = new FilteredElementCollector(doc);
            ElementCategoryFilter filter = new ElementCategoryFilter(BuiltInCategory.OST_Levels);

            return col.WherePasses(filter).ToElements().OfType<Level>().ToList();
        }

        /// <summary>
        /// Collects all views in the document based on Autodesk.Revit.DB FilteredElementCollector
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static IList<View> CollectAllViewsInDocument(Document doc)
        {
            FilteredElementCollector col = new FilteredElementCollector(doc);
            ElementCategoryFilter filter = new ElementCategoryFilter(BuiltInCategory.OST_Views);

            return col.WherePasses(filter).WhereElementIsNotElementType().ToElements().Select(x => x as View).ToList();
        }

        /// <summary>
        /// Collects all sheets in the document based on Autodesk.Revit.DB FilteredElementCollector
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static IList<ViewSheet> CollectAllSheetsInDocument(Document doc)
        {
            FilteredElementCollector col = new FilteredElementCollector(doc);
            ElementCategoryFilter filter = new ElementCategoryFilter(BuiltInCategory.OST_Sheets);

            return col.WherePasses(filter).WhereElementIsNotElementType().ToElements().OfType<ViewSheet>().ToList();
        }

        public static IList<View> CollectAllSchedulesInDocument(Document doc)
        {
            // Keeps schedule instances, not types; the View check drops anything else the category
            // returns.
            return new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Schedules)
                .WhereElementIsNotElementType()
                .Where(_ => _ is View)
                .Cast<View>()
                .ToList();
        }

        /// <summary>
        /// Collects all independent tags in a view based on Autodesk.Revit.DB FilteredElementCollector
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public static List<IndependentTag> CollectAllIndependentTagsInView(View view)
        {
            FilteredElementCollector col = new FilteredElementCollector(view.Document, view.Id);
            var iTags = col.OfClass(typeof(IndependentTag)).Cast<IndependentTag>().ToList();

            return iTags;
        }

        /// <summary>
        /// Collects all room tags in a view based on Autodesk.Revit.DB FilteredElementCollector
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public static List<Autodesk.Revit.DB.Architecture.RoomTag> CollectAllRoomTagsInView(View view)
        {
            FilteredElementCollector col = new FilteredElementCollector(view.Document, view.Id);
            // Room, area and space tags all derive from SpatialElementTag, and OfType keeps only
            // the room tags.
            var iTags = col
                .OfClass(typeof(SpatialElementTag))
                .OfType<Autodesk.Revit.DB.Architecture.RoomTag>()
                .ToList();

            return iTags;
        }

        /// <summary>
        /// Collects all elements based on BuiltinCategory Id from the provided category filter and from a given view
        /// </summary>
        /// <param name="view"></param>
        /// <param name="eCategory"></param>
        /// <param name="elementsInView"></param>
        /// <returns></returns>
        public static List<Element> CollectElementsNotTaggedInView(View view, BuiltInCategory eCategory, List<Element> elementsInView)
        {
            // Returns the elements of elementsInView that have no tag in this view, in input
            // order; an empty input gives an empty result. An element counts as tagged when a tag
            // in the view references it, or when one of its dependents of the tag class is owned
            // by this view.
            List<Element> elementsNotTagged = new List<Element>();
            // A set, so an element reached by several tags or references counts once.
            HashSet<ElementId> taggedElements = new HashSet<ElementId>();
            int viewId = view.Id.GetElementIdInteger();

            // Room tags are not IndependentTag, so for rooms the dependent check below looks for
            // SpatialElementTag instead.
            ElementClassFilter filterTagType = new ElementClassFilter(typeof(IndependentTag));

            if (eCategory == BuiltInCategory.OST_Rooms)
            {
                filterTagType = new ElementClassFilter(typeof(SpatialElementTag));
            }

            // This pass reads only independent tags, so for rooms the tagged state comes from the
            // dependent check alone.
            var iTags = CollectAllIndependentTagsInView(view);

            foreach (IndependentTag iTag in iTags)
            {
                // Only tags owned by this view and whose category id equals eCategory are counted.
                // Tags without a category are skipped.
                if (iTag.OwnerViewId.GetElementIdInteger() == viewId && iTag.Category != null)
                {
                    if (iTag.Category.Id.GetElementIdInteger().Equals((int)eCategory))
                    {

                        // Multi-leader tags can point at several elements, so all their local ids
                        // are taken. Otherwise each reference is resolved through the view's
                        // document, and references that resolve to nothing are skipped.
                        if (iTag.MultiLeader)
                        {
                            var ids = iTag.GetTaggedLocalElementIds();
                            foreach (var id in ids)
                            {
                                taggedElements.Add(id);
                            }
                        }

                        else
                        {
                            var refs = iTag.GetTaggedReferences();
                            foreach (var itemRef in refs)
                            {
                                if (itemRef != null)
                                {
                                    Element elem = view.Document.GetElement(itemRef);
                                    if (elem != null)
                                    {
                                        taggedElements.Add(elem.Id);
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // check if each element is in the overall list of tagged elements
            foreach (Element elem in elementsInView)
            {
                bool elementIsTagged = false;
                if (taggedElements.Contains(elem.Id))
                {
                    elementIsTagged = true;
                }

                // if it's not, then check dependent elements to see if an elmenet is tagged
                else
                {
                    IEnumerable<ElementId> depElem = elem.GetDependentElements(filterTagType);
                    List<int> depViewList = new List<int>();

                    // loop over each dependent element
                    // get the category of the element
                    // check if that category's id matches the id of this category's tag 
                    // if so, get that dependent element's owner view?
                    foreach (ElementId id in depElem)
                    {
                        Element dep = view.Document.GetElement(id);
                        if (dep != null && dep.Category != null)
                        {
                            // a room's dependents that pass the filter are its room tags
                            if (dep.Category.Id.GetElementIdInteger().Equals((int)eCategory) || eCategory == BuiltInCategory.OST_Rooms)
                            {
                                depViewList.Add(dep.OwnerViewId.GetElementIdInteger());
                            }
                        }
                    }

                    // A dependent counts only when it is owned by the view being checked.
                    if (depViewList.Contains(viewId))
                    {
                        elementIsTagged = true;
                    }
                }

                // if the element isn't tagged at all, then add that element to the not tagged list
                if (!elementIsTagged)
                {
                    elementsNotTagged.Add(elem);
                }
            }

            return elementsNotTagged;
        }
    }
}
