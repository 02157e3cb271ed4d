/*
 * Builds a Filter in three steps. The constructor fixes the parameter and comparison,
 * ParseInputValue turns raw user input into a value whose type follows a parameter's storage type,
 * and BuildFilter wraps the result. ParseInputValue returns this so the calls can be chained, and
 * it reads the storage type from its p argument, not from FilterParameter.
 */
using Autodesk.Revit.DB;
using RalveZo.Common.Enums;
using FilterEvaluator = RalveZo.Glyph.Model.Enums.FilterEvaluator;
using RalveZo.Common.Structs;

namespace RalveZo.Revit.Filter
{
    public class FilterFactory
    {
        public Parameter FilterParameter { get; set; }
        public FilterEvaluator Evaluator { get; set; }
        public object ParsedUserValue { get; set; }

        public FilterFactory(Parameter filterParameter, FilterEvaluator evaluator)
        {
            FilterParameter = filterParameter;
            Evaluator = evaluator;
        }

        /// <summary>
        /// Parses input from the user (as a generic object) to the type that matches the 
        /// parameter we are wanting to filter by
        /// </summary>
        /// <param name="input"></param>
        /// <param name="p">The parameter we are filtering by</param>
        /// <returns>A FilterFactory object that we can use to build our Filter object</returns>
        public FilterFactory ParseInputValue(object input, Parameter p)
        {
            // Null input is treated as an empty string, so the parses below fall back to their
            // defaults instead of reading null.
            if (input == null)
            {
                input = "";
            }

            switch (p.StorageType)
            {
                case StorageType.ElementId:
                    // A string holding an integer becomes an EvolveElementId; any other input,
                    // including non-strings, is kept unchanged.
                    if (int.TryParse(input as string, out int inputId))
                    {
                        EvolveElementId elementId = new EvolveElementId(inputId);

                        ParsedUserValue = elementId;
                    }
                    else
                    {
                        ParsedUserValue = input;
                    }

                    break;

                case StorageType.Double:
                    // Non-double input is parsed as text in the current culture. A failed parse or
                    // non-string input leaves 0; for example, "3.5" gives 3.5 and "abc" gives 0.
                    if (!(input is double doubValue))
                        double.TryParse(input as string, out doubValue);
                    ParsedUserValue = doubValue;
                    break;

                case StorageType.Integer:
                    // Yes/No parameters are stored as integers but get a bool value here. A bool
                    // is kept, "true" or "false" text is parsed without regard to case, and
                    // anything else becomes false.
                    if (p.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                    {
                        if (input is bool boolInput)
                        {
                            ParsedUserValue = boolInput;
                        }
                        else if (bool.TryParse(input as string, out bool parBool))
                        {
                            ParsedUserValue = parBool;
                        }
                        else
                        {
                            ParsedUserValue = false;
                        }
                    }
                    else
                    {
                        // This uses the same fallback as the double case, so unparsable or
                        // non-string input gives 0.
                        if (!(input is int intValue))
                            int.TryParse(input as string, out intValue);
                        ParsedUserValue = intValue;
                    }

                    break;

                case StorageType.String:
                    ParsedUserValue = input;
                    break;
            }

            return this;
        }
        public IFilter BuildFilter()
        {
            // ParsedUserValue stays null if ParseInputValue was never called or no storage case
            // matched. In that case an empty string is used as the value.
            if (ParsedUserValue != null)
                return new Filter(FilterParameter, Evaluator, ParsedUserValue);

            return new Filter(FilterParameter, Evaluator, "");
        }

    }
}
