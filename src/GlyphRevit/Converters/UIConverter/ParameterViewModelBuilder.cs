/*
 * Builds UI parameter view models and value lists for a Revit category. The main builder reads the
 * active model through RevitState.Document. It merges type parameters, deduplicated across every
 * element type of the category, with the parameters of one representative instance. Names that
 * occur more than once get a group-label prefix. GetAllParameterValues collects distinct display
 * strings for one named parameter, reading element types first and instances only when no type
 * yields a value. Its ElementId lookup always goes through RevitState.Document, even when the
 * values come from a passed document.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.LanguageConverter;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Elements;

namespace RalveZo.Glyph.Revit.Convert.UI
{
    public static class ParameterViewModelBuilder
    {
        /// <summary>
        /// Generates parameter view models for parameters in a specified category.
        /// </summary>
        /// <param name="builtInCategoryId">The category ID to retrieve parameters from.</param>
        /// <param name="editableOnly">If true, only parameters that are not read only will be returned.
        /// If false, all parameters will be returned.</param>
        /// <returns>A collection of parameter view models.</returns>
        public static IEnumerable<ParameterViewModel> GetParameterViewModelsForCategory(int builtInCategoryId, bool editableOnly = false)
        {
            // The int is cast without validation, so an id outside the enum still produces a
            // BuiltInCategory value and simply matches nothing.
            var builtInCategory = (BuiltInCategory)builtInCategoryId;
            // GetParametersForCategory returns an empty list when the category has no instances,
            // so nothing is yielded then, even if types exist.
            var parameters = GetParametersForCategory(RevitState.Document, builtInCategory);
            // The filter runs after type and instance parameters are merged, so it drops read-only
            // parameters from both sources.
            if (editableOnly)
                parameters = parameters.Where(p => (p.IsReadOnly == false)).ToList();
            // Type parameters come first in the merged list, so within a name group they keep
            // their place ahead of instance parameters.
            var parametersGroupByUniqueName = new Dictionary<string, List<Parameter>>();
            foreach (var parameter in parameters)
            {
                string key = parameter.Definition.Name;
                if (!parametersGroupByUniqueName.ContainsKey(key))
                {
                    parametersGroupByUniqueName.Add(key, new List<Parameter>());
                }
                parametersGroupByUniqueName[key].Add(parameter);
            }

            foreach (var parametersGroup in parametersGroupByUniqueName.Values)
            {
                foreach (var parameter in parametersGroup)
                {

                    string uniqueParameterName = parameter.Definition.Name;
                    // Only colliding names get the group label, e.g. two "Width" parameters in
                    // different groups become "Dimensions - Width" and "Construction - Width"; a
                    // name that occurs once stays bare.
                    if (parametersGroup.Count > 1)
                        uniqueParameterName = LabelUtils.GetLabelFor(parameter.Definition.ParameterGroup) + " - " + uniqueParameterName;

                    // The sixth argument is true when the owning element reports a valid type id.
                    var parameterViewModel = new ParameterViewModel(
                        parameter.Element.Category.Id.GetElementIdInteger(),
                        uniqueParameterName,
                        parameter.Id.GetElementIdInteger(),
                        parameter.UserModifiable,
                        parameter.IsReadOnly,
                        parameter.Element.GetTypeId() != ElementId.InvalidElementId,
                        StorageTypeConvertType(parameter.StorageType)
                    );

                    // A new list is built per parameter, so the Contains checks always pass and
                    // every Integer-storage parameter gets exactly "Yes" and "No", whatever the
                    // integer means.
                    var options = new List<string>();

                    // Add options based on parameter type
                    if (parameter.StorageType == StorageType.Integer)
                    {
                        if (!options.Contains("Yes"))
                            options.Add("Yes");
                        if (!options.Contains("No"))
                            options.Add("No");
                    }

                    parameterViewModel.UserInputValueOptions = options;

                    // Because this is an iterator, no document access happens until the caller
                    // enumerates the result.
                    yield return parameterViewModel;
                }
            }
        }
        


        public static List<string> GetAllParameterValues(Document doc, int categoryId, string parameterName)
        {
            // Values are sought on element types first; instances are read only by the fallback
            // below.
            var elementTypes = doc.NewCollector()
                .OfCategory((BuiltInCategory)categoryId)
                .WhereElementIsElementType()
                .ToElements();
            List<Element> elements = elementTypes.ToList();
            List<Parameter> parameters;

            // The Type pseudo-parameter returns type names instead of parameter values.
            if (parameterName == LanguageConverter.TypeString())
            {
                // Wall types are formatted as "Family: Type", e.g. "Basic Wall: Generic 200";
                // other categories return the bare type name.
                if (categoryId == (int)BuiltInCategory.OST_Walls && elements.OfType<WallType>().Any())
                {
                    var wallTypes = elements.OfType<WallType>().ToList();
                    return wallTypes.Select(t => $@"{t.FamilyName}: {t.Name}").ToList();
                }
               
                return elements.Select(t => t.Name).ToList();
            }
            // Each element contributes at most its first parameter with a matching definition
            // name, and only if that parameter has a value.
            parameters = elements.Select(e => e.Parameters.OfType<Parameter>().FirstOrDefault(p => p.Definition.Name == parameterName)).Where(p => p != null).Where(p => p.HasValue)
                .ToList();
            // Instances are consulted only when no element type produced a valued match, so type
            // values take precedence entirely.
            if (!parameters.Any())
            {
                var elementInstances = doc.NewCollector()
                .OfCategory((BuiltInCategory)categoryId)
                .WhereElementIsNotElementType()
                .ToElements();
                List<Element> elementList = elementInstances.ToList();

                List<Parameter> instanceParameters = elementList
                    .Select(e => e.Parameters.OfType<Parameter>().FirstOrDefault(p => p.Definition.Name == parameterName))
                    .Where(p => p != null)
                    .Where(p => p.HasValue).ToList();
                    parameters = instanceParameters;
                    
            }
            if (!parameters.Any())
                return new List<string>();

            // Keeps one parameter per owning element id before the values are converted to
            // strings.
            parameters = parameters.GroupBy(p => p.Element.Id.GetElementIdInteger()).Select(g => g.First()).ToList();
                var parameterValues = new List<string>();

                // Distinct keeps the first occurrence of each string, so the result follows
                // collector order.
                parameterValues = parameters.Select(p => GetParameterValueAsString(p)).Distinct().ToList();

                
            
           
            return parameterValues;
        }

        public static string GetParameterValueAsString(Parameter parameter)
        {
            // Null or unset parameters give an empty string rather than throwing.
            if (parameter == null || !parameter.HasValue) return "";

           

               
            switch (parameter.StorageType)
            {
                
                case StorageType.Integer:
                    // AsValueString gives the display text; the raw integer is used only when it
                    // returns null.
                    return parameter.AsValueString() ?? parameter.AsInteger().ToString();
                   
                case StorageType.Double:
                    // The fallback is the raw double from AsDouble, in Revit internal units rather
                    // than display units.
                    return parameter.AsValueString() ?? parameter.AsDouble().ToString();
                   
                case StorageType.String:
                    if (parameter.AsValueString() != null)
                        return parameter.AsValueString();
                   
                    // Strings use the display text when present, otherwise the stored string.
                    return parameter.AsString().ToString();
                    
                case StorageType.ElementId:
                    if (parameter.AsValueString() != null)
                        return parameter.AsValueString();
                   
                    // Without display text, the name of the element whose id equals parameter.Id
                    // is used, and the literal "ElementID" is the last resort.
                    if (parameter.Id != null)
                    {
                        var revitElement = RevitState.Document.GetElement(parameter.Id);
                        if (revitElement != null)
                        {
                            return revitElement.Name;
                        }
                    }
                    
                        return "ElementID";
                // None and any unexpected storage type yield an empty string.
                case StorageType.None:

                default:

                    return string.Empty;
            }

        }

        /// <summary>
        /// Maps Revit storage types onto the model enum one-to-one; any unlisted value maps to
        /// Invalid.
        /// </summary>
        public static Model.Enums.StorageType StorageTypeConvertType(StorageType storageType)
        {
            switch (storageType)
            {
                case StorageType.None: { return Model.Enums.StorageType.Invalid; }
                case StorageType.Integer: { return Model.Enums.StorageType.Integer; }
                case StorageType.Double: { return Model.Enums.StorageType.Double; }
                case StorageType.String: { return Model.Enums.StorageType.String; }
                case StorageType.ElementId: { return Model.Enums.StorageType.ElementId; }
            }
            return Model.Enums.StorageType.Invalid;
        }
        /// <summary>
        /// Type parameters are collected only when an instance exists. The result lists them before
        /// the instance parameters.
        /// </summary>
        private static List<Parameter> GetParametersForCategory(Document doc, BuiltInCategory builtInCategory)
        {
            var instanceParameters = GetInstanceParametersForCategory(doc, builtInCategory).ToList();
            if (!instanceParameters.Any())
                return new List<Parameter>();
            var typeParameters = GetTypeParametersForCategory(doc, builtInCategory).ToList();

            var parameters = new List<Parameter>(typeParameters);
            parameters.AddRange(instanceParameters);
            return parameters;
        }

        /// <summary>
        /// Deduplicates across all element types by group label plus name, so each Parameter
        /// returned belongs to the first type that has it.
        /// </summary>
        public static IEnumerable<Parameter> GetTypeParametersForCategory(Document doc, BuiltInCategory categoryId)
        {
            var items = new Dictionary<string, bool>();
            var elements = doc.NewCollector()
                .OfCategory(categoryId)
                .WhereElementIsElementType()
                .ToList();
            foreach (var element in elements)
            {
                var params1 = element.GetOrderedParameters().OfType<Parameter>().ToList();
                foreach (var parameter in params1)
                {
                    // The key includes the group label so that equally named parameters in
                    // different groups both survive.
                    var uniqueBuiltInKey = LabelUtils.GetLabelFor(parameter.Definition.ParameterGroup) + " - " +  parameter.Definition.Name;
                    if (items.ContainsKey(uniqueBuiltInKey))
                        continue;
                    items.Add(uniqueBuiltInKey, true);
                    yield return parameter;
                }
            }
        }

        public static IEnumerable<Parameter> GetInstanceParametersForCategory(Document doc, BuiltInCategory categoryId)
        {
            // Instance parameters are read from this single representative element, not from every
            // instance.
            var element = doc.NewCollector()
                .OfCategory(categoryId)
                .WhereElementIsNotElementType()
                .FirstElement();
            // For views, a template found first is swapped for the first non-template view;
            // element may become null here if every view is a template.
            if (categoryId.Equals(BuiltInCategory.OST_Views))
            {
                if (element is View vw && vw.IsTemplate)
                {
                    Debug.WriteLine(element.Name);
                    Debug.WriteLine(vw.Title);
                    element = doc.NewCollector().OfCategory(categoryId)
                               .WhereElementIsNotElementType()
                               .ToElements().OfType<View>()
                               .FirstOrDefault(x => x.IsTemplate == false); 
                    Debug.WriteLine(element.Name);
                }
            }

            // For every category except sheets, a view that is not an elevation is replaced. The
            // first non-template elevation, section or 3D view in collector order is accepted,
            // whichever of the three comes first.
            if (categoryId != BuiltInCategory.OST_Sheets)
            {
                if (element is View vw && vw.ViewType != ViewType.Elevation)
                {
                    // Prefer a non-template elevation, section or 3D view
                    Debug.WriteLine("-----");
                    Debug.WriteLine(element.Name);
                
                    element = doc.NewCollector()
                        .OfCategory(categoryId)
                        .WhereElementIsNotElementType()
                        .ToElements()
                        .OfType<View>()
                        .FirstOrDefault(x => (x.IsTemplate == false && x.ViewType == ViewType.Elevation)
                                             || (x.IsTemplate == false && x.ViewType == ViewType.Section)
                                             || (x.IsTemplate == false && x.ViewType == ViewType.ThreeD));
                
                    // Fallback: pick the first view
                    if (element == null)
                    {
                        element = doc.NewCollector()
                            .OfCategory(categoryId)
                            .WhereElementIsNotElementType()
                            .ToElements()
                            .OfType<View>()
                            .FirstOrDefault();
                    }
                }
            }
            // With no representative element, nothing is yielded and the caller sees an empty
            // sequence.
            if (element == null)
                yield break;
            var parameters = element.GetOrderedParameters().ToList();
            // The type-selection parameter is appended so that it appears among the instance
            // parameters.
            var name = element.get_Parameter(BuiltInParameter.SYMBOL_ID_PARAM);
            if (name != null)
                parameters.Add(name);
            foreach (var parameter in parameters)
            {
                yield return parameter;
            }
        }

        /// <summary>
        /// Builds view models from type parameters only, without the instance merge or the Yes/No
        /// options.
        /// </summary>
        public static IEnumerable<ParameterViewModel> GetTypeParameterViewModelsForCategory(int inCategory)
        {
            var categoryId = (BuiltInCategory)inCategory;
            var parameters = GetTypeParametersForCategory(RevitState.Document, categoryId).ToList();
            var viewModels = new List<ParameterViewModel>();
            foreach (var parameter in parameters)
            {
                var name = parameter.Definition.Name;
                // The check is on the total parameter count, so any category with more than one
                // type parameter prefixes every name with its group label.
                if (parameters.Count > 1)
                    name = LabelUtils.GetLabelFor(parameter.Definition.ParameterGroup) + " - " + name;
                var viewModel = new ParameterViewModel(
                    parameter.Element.Category.Id.GetElementIdInteger(),
                    name,
                    parameter.Id.GetElementIdInteger(),
                    parameter.UserModifiable,
                    parameter.IsReadOnly,
                    parameter.Element.GetTypeId() != ElementId.InvalidElementId,
                    StorageTypeConvertType(parameter.StorageType)
                );
        
                viewModels.Add(viewModel);
            }

            // Results are sorted by display name, whereas GetParameterViewModelsForCategory keeps
            // collection order.
            return viewModels.OrderBy(x => x.ParameterName);
        }

    }
}
