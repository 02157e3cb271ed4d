/*
 * Filters Revit elements by comparing one named parameter against a user-supplied value, and
 * supplies the candidate values and comparison operators offered for a parameter.
 * GetAllParameterValues gathers a category's parameters, preferring type-level over instance-level
 * ones, and returns their distinct string forms. FilterElements can take those gathered parameters
 * to compare integer and imperial double values through real parameters instead of text. The three
 * Compare overloads cascade from parameter-to-parameter, to storage-typed strings parsed as
 * numbers, to plain string comparison. GetParameterValueAsString is the shared text form used
 * throughout.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Revit.Extensions;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.LanguageConverter;
using StorageType = Autodesk.Revit.DB.StorageType;

#endregion

namespace RalveZo.Glyph.Core.Filters;

public static class Filter
{

    #region Private Fields

    /// <summary>
    /// Operators for text, ElementId and any unrecognised storage type.
    /// </summary>
    private static IEnumerable<FilterEvaluator> stringEvaluators
        = new List<FilterEvaluator>
        {
            FilterEvaluator.Equals,
            FilterEvaluator.DoesNotEqual,
            FilterEvaluator.Contains,
            FilterEvaluator.DoesNotContain,
            FilterEvaluator.StartsWith,
            FilterEvaluator.EndsWith
        };

    /// <summary>
    /// Double parameters get ordering operators on top of equality, but none of the text operators
    /// such as Contains.
    /// </summary>
    private static IEnumerable<FilterEvaluator> doubleEvaluators
        = new List<FilterEvaluator>
        {
            FilterEvaluator.Equals,
            FilterEvaluator.DoesNotEqual,
            FilterEvaluator.GreaterThan,
            FilterEvaluator.LessThan,
        };

    /// <summary>
    /// Integer parameters are offered only equality tests, even though Compare can also order
    /// integers.
    /// </summary>
    private static IEnumerable<FilterEvaluator> intEvaluators
       = new List<FilterEvaluator>
       {
            FilterEvaluator.Equals,
            FilterEvaluator.DoesNotEqual
       };
    #endregion

    #region Methods (Public)        

    // This filter method handle string, double, ints
    public static List<Element> FilterElements(List<Element> inputElements, string parameterName, string input,
        FilterEvaluator filterEvaluator, List<Parameter> possibleTypeParameters = null, List<Parameter> possibleParameters = null)
    {
        // Null elements are skipped. Each element takes one of three paths: the Type name compared
        // as-is, a direct lookup compared as upper-cased text when either gathered list is
        // missing, or a type-first lookup that can use the gathered parameters.
        var validElements = new List<Element>();
        // Makes the imperial conversion of input happen at most once for the whole loop, because
        // input is overwritten with the converted value and converting again would convert the
        // already converted value.
        bool convertedSuccessful = false;
        foreach (var element in inputElements)
        {
            if (element is not null)
            {
                //search by type requested 
                if (parameterName == LanguageConverter.TypeString())
                {
                    // Unlike the other paths this one does not upper-case, so matching is
                    // case-sensitive; a missing parameter gives null, which Compare treats as no
                    // match.
                    var elementParameter = element.LookupParameter(parameterName)?.AsValueString();
                    //we need custom behaviour to only search the wall family TYPE
                    if (element is Wall asWall && asWall.WallType is not null)
                    {
                        // Walls are matched as "Family: Type", the same form GetAllParameterValues
                        // offers for wall types, so a value picked from that list can match.
                        elementParameter = $"{asWall.WallType.FamilyName}: {element.LookupParameter(parameterName)?.AsValueString()}";
                    }
                    if (Compare(filterEvaluator, elementParameter, input))
                    {
                        validElements.Add(element);
                    }
                    // Type-path elements never reach the parameter paths below.
                    continue;
                }


                Parameter? elementParameter1 = null;
                // Without both gathered lists no numeric handling happens and values compare only
                // as upper-cased strings.
                if (possibleTypeParameters is null || possibleParameters is null)
                {
                    var pam = element.LookupParameter(parameterName);
                    // A name carrying the scope box prefix plus " - " falls back to the bare name,
                    // e.g. "<prefix> - Name" looks up "Name". parameterName itself is reassigned,
                    // so every later element also uses the stripped name, on either branch.
                    if (pam is null && parameterName.Contains(LanguageConverter.ScopeBoxString() + " - "))
                    {
                        parameterName = parameterName.Replace(LanguageConverter.ScopeBoxString() + " - ", "");
                        pam = element.LookupParameter(parameterName);
                    }

                    // A missing parameter turns into an empty string here, so DoesNotEqual and
                    // DoesNotContain still match elements that lack it.
                    if (Compare(filterEvaluator, GetParameterValueAsString(pam).ToUpper(), input.ToUpper()))
                    {
                        validElements.Add(element);
                    }
                }
                else
                {
                    // Type parameters are checked first, so a value defined on the type wins over
                    // an instance parameter of the same name.
                    var type = element.Document.GetElement(element.GetTypeId()) as ElementType;
                    Parameter? elementTypeParam = null;
                    if (type is not null)
                    {
                        elementTypeParam = type.Parameters.OfType<Parameter>().FirstOrDefault(p => p.Definition.Name == parameterName);
                    }

                    if (elementTypeParam is null)
                    {
                        elementParameter1 = element.LookupParameter(parameterName);
                    }
                    else
                    {
                        elementParameter1 = elementTypeParam;
                    }

                    //If the element does not contain the parameter is invalid regardless so skip it
                    if (elementParameter1 is not null && elementParameter1.Element is not null)
                    {
                        Parameter possibleParameter = null;

                        //Attemp to match the value to one of our stored values
                        //This is required to have a match for Boolean parameters and
                        //To support values with different units for lengths(e.g. feet vs inches)
                        if (elementParameter1.StorageType == StorageType.Integer)
                        {
                            // Picks the gathered parameter whose string form equals input exactly,
                            // so the later comparison uses native integer values rather than
                            // display text.
                            possibleParameter = possibleParameters.FirstOrDefault(p => GetParameterValueAsString(p) == input);
                        }

                        // Runs only for the first double parameter met in an imperial document,
                        // and only when input parses as a number.
                        if ((elementParameter1.StorageType == StorageType.Double) && element.Document.DisplayUnitSystem == DisplayUnit.IMPERIAL && !convertedSuccessful)
                        {
                            bool result = Double.TryParse(input, out double asDouble);
                            if (result)
                            {
                                // The lookup uses input before conversion; the converted string
                                // then serves every later element.
                                possibleParameter = possibleParameters.FirstOrDefault(p => GetParameterValueAsString(p) == input);
                                input = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(RevitDisplayUnit.Imperial, asDouble).ToString();
                                convertedSuccessful = true;
                            }

                        }


                        // A matched gathered parameter means comparing parameter to parameter, so
                        // GreaterThan and LessThan use native numbers. Otherwise both sides are
                        // upper-cased strings and the element's storage type decides whether they
                        // are parsed as numbers first.
                        if (possibleParameter is not null)
                        {
                            if (Compare(filterEvaluator, elementParameter1, possibleParameter))
                            {
                                validElements.Add(element);
                            }
                        }
                        else if (Compare(filterEvaluator, elementParameter1.StorageType, GetParameterValueAsString(elementParameter1).ToUpper(), input.ToUpper()))
                        {
                            validElements.Add(element);
                        }
                    }
                }
            }
        }
        return validElements;
    }

    /// <summary>
    /// Maps a storage type to the operators a user may choose for it.
    /// </summary>
    public static List<FilterEvaluator> GetPossibleEvaluatorsForParameterType(RalveZo.Glyph.Model.Enums.StorageType currentParameterStorageType)
    {
        IEnumerable<FilterEvaluator> evaluators;

        switch (currentParameterStorageType)
        {
            case RalveZo.Glyph.Model.Enums.StorageType.Integer:
                evaluators = intEvaluators;
                break;

            case RalveZo.Glyph.Model.Enums.StorageType.Double:
                evaluators = doubleEvaluators;
                break;

            // ElementId and any other storage type fall back to the text operators.
            case RalveZo.Glyph.Model.Enums.StorageType.ElementId:
            default:
                evaluators = stringEvaluators;
                break;
        }

        // Returns a fresh copy, so changes made by a caller leave the static lists untouched.
        return new List<FilterEvaluator>(evaluators);
    }

    /// <summary>
    /// Collects the values a user can pick for parameterName in a category. For the Type name it
    /// gives only names; otherwise it gives the parameters found plus their distinct value strings.
    /// </summary>
    public static (List<Parameter> parameters, List<Parameter> typeParameters, List<string> fieldNames) GetAllParameterValues(
    Document doc, int categoryId, string parameterName)
    {
        var elements = new List<Element>();
        // Starts from the category's element types, not its instances.
        elements = doc.NewCollector().OfCategory((BuiltInCategory)categoryId).WhereElementIsElementType().ToElements().ToList();
        List<Parameter> typeparameters;
        List<Parameter> parameters;


        List<string> parameterValues;

        //Type filter try filter by wall type
        if (parameterName == LanguageConverter.TypeString())
        {
            // When this category holds WallType elements, names take the "Family: Type" form that
            // FilterElements builds for walls.
            if (categoryId == -2000011 && elements.OfType<WallType>().Any())
            {
                var wallTypes = elements.OfType<WallType>().ToList();
                // Type results carry no parameter lists and are not de-duplicated.
                return (null, null, wallTypes.Select(t => $"{t.FamilyName}: {t.Name}").ToList());
            }
            return (null, null, elements.Select(t => t.Name).ToList());
        }

        //Get all the parameters and values that corresponds to the user parameter name
        typeparameters = elements
               .Select(e => e.Parameters.OfType<Parameter>().FirstOrDefault(p => p.Definition.Name == parameterName))
               .Where(p => p != null)
               .Where(p => p.HasValue)
               .ToList();
        // Per element only the first parameter with that name and a value is kept. Instance
        // parameters are collected only when no element type has one.
        List<Parameter> validParameters = null;
        if (typeparameters.Any())
        {
            //There were parameters in the type. Use these parameters and values
            validParameters = typeparameters;
        }
        else
        {
            var newElements = doc.NewCollector().OfCategory((BuiltInCategory)categoryId).WhereElementIsNotElementType().ToElements().ToList();
            //There were no parameters in the type level. Use the instance parameters
            validParameters = newElements
               .Select(e => e.Parameters.OfType<Parameter>().FirstOrDefault(p => p.Definition.Name == parameterName))
               .Where(p => p != null)
               .Where(p => p.HasValue)
               .ToList();
        }
        if (!validParameters.Any())
        {
            // The default tuple has all three members null, so callers must check before use.
            return (default);
        }

        //Get the values as strings
        parameterValues = new List<string>();
        // Distinct drops repeated strings, so the value list can be shorter than the parameter
        // list, e.g. three elements whose values all read "12" yield the single value "12".
        parameterValues = validParameters.Select(p => GetParameterValueAsString(p)).Distinct().ToList();

        // typeparameters is returned even when the instance parameters were used, in which case it
        // is empty.
        return new(validParameters, typeparameters, parameterValues);
    }

    public static string GetParameterValueAsString(Parameter parameter)
    {
        if (parameter == null || !parameter.HasValue)
        {
            return "";
        }

        switch (parameter.StorageType)
        {
            // AsValueString gives the formatted display text; the raw integer is used only when
            // that is null.
            case StorageType.Integer:
                //Try get the value as string first
                return parameter.AsValueString() ?? parameter.AsInteger().ToString();

            // Doubles give the raw AsDouble value formatted with the current culture, not the
            // display text, so the string is in Revit internal units.
            case StorageType.Double:
                var asDouble = parameter.AsDouble();
                return parameter.AsDouble().ToString();
            case StorageType.String:
                //Try get the value as string first. Useful for scope boxes
                return parameter.AsValueString() ?? parameter.AsString().ToString();
            case StorageType.ElementId:
                return parameter.AsValueString() ?? parameter.AsElementId().ToString();
            // Storage type None, or any other, yields an empty string, which matches only empty or
            // containment tests.
            case StorageType.None:
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Only GreaterThan and LessThan on integer or double parameters compare native values. Every
    /// other case falls through to comparing the two parameters' string forms.
    /// </summary>
    public static bool Compare(FilterEvaluator filterEvaluator, Parameter elementParameter, Parameter userSelectedParameterValue)
    {
        if (elementParameter.StorageType == StorageType.Integer)
        {
            switch (filterEvaluator)
            {
                case FilterEvaluator.GreaterThan:
                    return elementParameter.AsInteger().CompareTo(userSelectedParameterValue.AsInteger()) == 1;

                case FilterEvaluator.LessThan:
                    return elementParameter.AsInteger().CompareTo(userSelectedParameterValue.AsInteger()) == -1;
            }
        }
        if (elementParameter.StorageType == StorageType.Double)
        {
            switch (filterEvaluator)
            {
                case FilterEvaluator.GreaterThan:
                    return elementParameter.AsDouble().CompareTo(userSelectedParameterValue.AsDouble()) == 1;

                case FilterEvaluator.LessThan:
                    return elementParameter.AsDouble().CompareTo(userSelectedParameterValue.AsDouble()) == -1;
            }
        }

        //Other comparisons do not need conversion
        var asString1 = GetParameterValueAsString(elementParameter);
        var asString2 = GetParameterValueAsString(userSelectedParameterValue);

        return Compare(filterEvaluator, asString1, asString2);
    }

    /// <summary>
    /// Parses both strings according to the storage type for GreaterThan and LessThan. If either
    /// parse fails, or the operator is something else, it falls back to text. E.g. with Double,
    /// "10" GreaterThan "9" is true numerically, whereas the string fallback would order "10"
    /// before "9".
    /// </summary>
    public static bool Compare(FilterEvaluator filterEvaluator, StorageType storageType, string value1, string value2)
    {
        if (storageType == StorageType.Integer)
        {
            bool result1 = int.TryParse(value1, out int value1AsInt);
            bool result2 = int.TryParse(value2, out int value2AsInt);

            if (result1 && result2)
            {
                switch (filterEvaluator)
                {
                    case FilterEvaluator.GreaterThan:
                        return value1AsInt.CompareTo(value2AsInt) == 1;

                    case FilterEvaluator.LessThan:
                        return value1AsInt.CompareTo(value2AsInt) == -1;
                }
            }
        }
        if (storageType == StorageType.Double)
        {
            bool result1 = double.TryParse(value1, out double value1AsDouble);
            bool result2 = double.TryParse(value2, out double value2AsDouble);

            if (result1 && result2)
            {
                switch (filterEvaluator)
                {
                    case FilterEvaluator.GreaterThan:
                        return value1AsDouble.CompareTo(value2AsDouble) == 1;

                    case FilterEvaluator.LessThan:
                        return value1AsDouble.CompareTo(value2AsDouble) == -1;
                }
            }
        }

        return Compare(filterEvaluator, value1, value2);
    }

    /// <summary>
    /// A null on either side never matches, not even for DoesNotEqual. Equality and the contains
    /// and prefix or suffix tests are case-sensitive, which is why FilterElements upper-cases both
    /// sides where it wants case-insensitive matching. GreaterThan and LessThan order the strings
    /// by String.CompareTo.
    /// </summary>
    public static bool Compare(FilterEvaluator filterEvaluator, string value1, string value2)
    {
        if (value1 == null || value2 == null)
        {
            return false;
        }

        switch (filterEvaluator)
        {
            case FilterEvaluator.Equals:
                return value1.Equals(value2);

            case FilterEvaluator.DoesNotEqual:
                return !value1.Equals(value2);

            case FilterEvaluator.Contains:
                return value1.ToString().Contains(value2);

            case FilterEvaluator.DoesNotContain:
                return !value1.ToString().Contains(value2);

            case FilterEvaluator.GreaterThan:
                bool dwadwa = value1.CompareTo(value2) > 0;

                return dwadwa;

            case FilterEvaluator.LessThan:
                return value1.CompareTo(value2) == -1;

            case FilterEvaluator.StartsWith:
                return value1.StartsWith(value2);

            case FilterEvaluator.EndsWith:
                return value1.EndsWith(value2);

            // An evaluator with no case here never matches.
            default:
                return false;
        }
    }

    #endregion

}
