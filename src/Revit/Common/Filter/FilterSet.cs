/*
 * Groups filters, each of which may itself be a FilterSet, and applies them one after another, so
 * an element must pass every filter in the set. An empty set returns the input unchanged. The list
 * is serialized with Json.NET, but the document is set only by the public constructor and is read
 * only by the id-based CreateFilterInSet.
 */
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Revit.Parameters;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;


namespace RalveZo.Revit.Filter
{
    [JsonObject]
    public class FilterSet : IFilter, IEnumerable
    {
        [JsonProperty] private IList<IFilter> _filtersInSet = new List<IFilter>();
        private Document doc;



        [JsonConstructor]
        private FilterSet()
        {
        }
        public FilterSet(Document doc)
        {
            this.doc = doc;
        }

        public IEnumerable<Element> FilterElements(IEnumerable<Element> elements)
        {
            IEnumerable<Element> elementsToFilter = elements;
            foreach (IFilter filterInSet in _filtersInSet)
                elementsToFilter = filterInSet.FilterElements(elementsToFilter);

            return elementsToFilter;
        }

        public void AddFilter(IFilter filter)
        {
            _filtersInSet.Add(filter);
        }

        public void RemoveFilter(IFilter filter)
        {
            // Removes the first matching entry. Neither Filter nor FilterSet overrides Equals, so
            // a match means the same instance.
            _filtersInSet.Remove(filter);
        }

        public IEnumerator GetEnumerator()
        {
            return _filtersInSet.GetEnumerator();
        }

        public Filter CreateFilterInSet(Parameter parameterToFilterBy, FilterEvaluator filterEvaluator,
                                                   object valueToFilterBy)
        {
            var newFilter = new Filter(parameterToFilterBy, filterEvaluator, valueToFilterBy);
            _filtersInSet.Add(newFilter);

            return newFilter;
        }

        public Filter CreateFilterInSet(int categoryId, int parameterId, FilterEvaluator filterEvaluator,
                                                                     object valueToFilterBy)
        {
            // Resolves the parameter from its ids in the stored document. The Filter constructor
            // then reads that parameter's id and its element's category.
            var param = ParameterUtil.GetParameterByCategoryAndId(doc, categoryId, parameterId);
            var newFilter = new Filter(param , filterEvaluator, valueToFilterBy);
            _filtersInSet.Add(newFilter);

            return newFilter;
        }
    }
}
