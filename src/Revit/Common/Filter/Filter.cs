/*
 * Holds one parameter condition (parameter, comparison and value) that can be saved with Json.NET
 * and tested against elements. Only the integer ids of the parameter and its category are stored,
 * and GetParameter resolves them in a document when needed. FilterElements first checks that the
 * parameter resolves. It then asks EvaluateElement about each element, which finds the parameter
 * by id, reads it in the form chosen by ValueToFilterBy's runtime type, and compares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Parameters;
using Newtonsoft.Json;

namespace RalveZo.Revit.Filter
{
    [JsonObject]
    public class Filter : IFilter
    {
        /// <summary>
        /// This is private but marked for serialization, so it survives a JSON round trip along
        /// with the public ParameterId.
        /// </summary>
        [JsonProperty] private int categoryId { get; set; }
        public int ParameterId { get; set; }
        [JsonProperty] public FilterEvaluator FilterEvaluator { get; private set; }
        /// <summary>
        /// With default Json.NET settings, an integer held in this object property comes back as a
        /// long after a round trip.
        /// </summary>
        public object ValueToFilterBy { get; set; }

        [JsonConstructor]
        private Filter()
        {
        }

        internal Filter(Parameter parameterToFilterBy, FilterEvaluator filterEvaluator, object valueToFilterBy)
        {
            ParameterId = parameterToFilterBy.Id.GetElementIdInteger();
            categoryId = parameterToFilterBy.Element.Category.Id.GetElementIdInteger();
            FilterEvaluator = filterEvaluator;
            ValueToFilterBy = valueToFilterBy;
        }

        public Parameter GetParameter(Document doc)
        {
            return ParameterUtil.GetParameterByCategoryAndId(doc, categoryId, ParameterId);
        }

        public IEnumerable<Element> FilterElements(IEnumerable<Element> elements)
        {
            IList<Element> filteredElements = new List<Element>();
            IList<Element> elementsToFilter = elements.ToList();
            // The document is taken from the first element, so doc is null for an empty sequence.
            Document doc = elementsToFilter.FirstOrDefault()?.Document;

            Parameter parToFilter = GetParameter(doc);

            // If the parameter does not resolve or no value is set, no element passes.
            if (parToFilter != null && ValueToFilterBy != null)
                foreach (Element e in elementsToFilter)
                    if (EvaluateElement(e))
                    {
                        filteredElements.Add(e);
                    }

            return filteredElements;
        }

        public bool EvaluateElement(Element e)
        {
            // The parameter is matched by integer id alone, and an element that lacks it fails the
            // filter.
            Parameter p = e.Parameters.Cast<Parameter>().FirstOrDefault(param => param.Id.GetElementIdInteger().Equals(ParameterId));

            return EvaluateParameter(p);
        }

        private bool EvaluateParameter(Parameter p)
        {
            if (p == null)
            {
                return false;
            }

            IComparable paramValue = null;
            // Reads the parameter in the storage form that matches the filter value's type, so
            // Equals and CompareTo see like types. Any other value type leaves paramValue null,
            // and the element fails.
            switch (ValueToFilterBy)
            {
                case int _:
                    paramValue = p.AsInteger();
                    break;
                case long _:
                    // AsInteger returns an int, so it is widened to long. Comparing a boxed int
                    // with a long would make Equals false and make CompareTo throw.
                    paramValue = (long)p.AsInteger();
                    break;
                case double _:
                    paramValue = p.AsDouble();
                    break;
                case string _:
                    paramValue = p.AsString();
                    break;
                case ElementId _:
                    paramValue = p.AsElementId().GetElementIdInteger();
                    break;
            }

            return EvaluateParameterValue(paramValue);

        }


        private bool EvaluateParameterValue(IComparable paramValueToEvaluate)
        {
            if (paramValueToEvaluate == null)
            {
                return false;
            }
            // An ElementId filter value is compared by its integer form, matching how
            // EvaluateParameter read the parameter.
            object valueToCompare = ValueToFilterBy is ElementId idToFilterBy ? (object)idToFilterBy.GetElementIdInteger() : ValueToFilterBy;
            switch (FilterEvaluator)
            {
                case FilterEvaluator.Equals:
                    return paramValueToEvaluate.Equals(valueToCompare);
                case FilterEvaluator.DoesNotEqual:
                    return !paramValueToEvaluate.Equals(valueToCompare);
                case FilterEvaluator.GreaterThan:
                    // Only a CompareTo result of exactly 1 counts here, and only exactly -1 for
                    // LessThan.
                    return paramValueToEvaluate.CompareTo(valueToCompare) == 1;
                case FilterEvaluator.LessThan:
                    return paramValueToEvaluate.CompareTo(valueToCompare) == -1;
                case FilterEvaluator.Contains:
                    // This is a case-sensitive substring test on the parameter value's text, used
                    // only when the filter value is a string; for example, "Level 1" contains
                    // "Level".
                    return ValueToFilterBy is string valueToFilterBy && paramValueToEvaluate.ToString().Contains(valueToFilterBy);
            }

            return false;
        }
    }
}
