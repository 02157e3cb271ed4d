/*
 * Reads parameter lists from the first element found in a category, turns parameter values into
 * text, copies parameter values from one element to another and extracts a named resource embedded
 * in the assembly. The type and instance lookups are lazy iterators that each sample a single
 * element. GetAllUniqueParametersForCategory runs both of them at once and returns the results as
 * lists. GetParameterByCategoryAndId also samples elements this way: it tries an instance first
 * and then falls back to an element type.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.Revit.DB;
using RalveZo.Revit.Extensions;
using RalveZo.Common.Utils;

#nullable enable
namespace RalveZo.Revit.Parameters
{
    public static class ParameterUtil
    {
        public static (IList<Parameter> typeParams, IList<Parameter> instParams) GetAllUniqueParametersForCategory(Document doc, BuiltInCategory categoryId)
        {
            // ToList runs both lazy iterators right away, so the tuple holds finished lists. Each
            // list comes from one sample element, the type list first and then the instance list.
            IList<Parameter> typeParams = GetTypeParametersForCategory(doc, categoryId).ToList();
            IList<Parameter> instParams = GetInstanceParametersForCategory(doc, categoryId).ToList();

            return (typeParams, instParams);
        }

        public static IEnumerable<Parameter> GetTypeParametersForCategory(Document doc, BuiltInCategory categoryId)
        {
            // Only the first element type in the category is sampled, and its parameters stand for
            // the whole category. When the category has no element types the iterator yields
            // nothing. The collector runs only when the caller starts enumerating.
            Element e = doc.NewCollector().OfCategory(categoryId).WhereElementIsElementType().FirstElement();
            if(e != null)
            {
                IList<Parameter> pList = e.Parameters.Cast<Parameter>().ToList();
                foreach(Parameter b in pList)
                {
                    yield return b;
                }
            }
        }

        public static IEnumerable<Parameter> GetInstanceParametersForCategory(Document doc, BuiltInCategory categoryId)
        {
            // Works like the type version but samples the first instance (non-type) element, so
            // the type's own parameters are not included.
            Element e = doc.NewCollector().OfCategory(categoryId).WhereElementIsNotElementType().FirstElement();
            if(e != null)
            {
                IList<Parameter> pList = e.Parameters.Cast<Parameter>().ToList();
                foreach(Parameter b in pList)
                {
                    yield return b;
                }
            }
        }

        /// <summary>
        /// Extension that turns a parameter's value into text according to its storage type. A null
        /// parameter gives the text "null".
        /// </summary>
        public static string ParameterToString(this Parameter p)
        {
            string output = "null";
            if(p != null)
            {
                switch(p.StorageType)
                {
                    case StorageType.Double:
                        // The stored double is rounded to at most four decimals and trailing zeros
                        // are dropped, so 2.50000 becomes "2.5" and 0.123456 becomes "0.1235".
                        output = p.AsDouble().ToString("0.####");
                        break;
                    case StorageType.Integer:
                        output = p.AsInteger().ToString();
                        break;
                    case StorageType.String:
                        output = p.AsString();
                        break;
                    case StorageType.ElementId:
                        // For ElementId storage the display text Revit gives for the value is
                        // used, not the numeric id.
                        output = p.AsValueString();
                        break;
                    case StorageType.None:
                        output = "none";
                        break;
                }
            }
            return output;
        }

        /// <summary>
        /// Name of the embedded resource that both download methods pass to AssemblyUtil.
        /// </summary>
        private static string _resourceName = "RalveZo_StandardAppParameters.txt";

        [Obsolete("Use method DownloadRalveZoStandardAppSharedParameterFile() with no input.")]
        public static string DownloadRalveZoStandardAppSharedParameterFile(string pathToStreamTo)
        {
            return AssemblyUtil.DownloadTemporaryResourceFromDLL(Assembly.GetExecutingAssembly(), _resourceName);
        }

        public static string DownloadRalveZoStandardAppSharedParameterFile()
        {
            // Extracts the _resourceName resource from the executing assembly through AssemblyUtil
            // and returns the string it gives back.
            return AssemblyUtil.DownloadTemporaryResourceFromDLL(Assembly.GetExecutingAssembly(), _resourceName);
        }

        //Match the parameter information of one element to another.
        public static bool MatchParametersOfElements(Element fromParamsElement, Element toParamsElement)
        {
            // For each source parameter, the target's parameters are scanned until one with the
            // same Id turns up. That parameter is set from the source and the inner scan stops.
            // Source parameters with no match leave the target unchanged, and the work grows with
            // the product of the two parameter counts.
            foreach(Parameter fromP in fromParamsElement.GetOrderedParameters())
            {
                foreach(Parameter toP in toParamsElement.GetOrderedParameters())
                {
                    if(fromP.Id != toP.Id) continue;

                    toP.Set(fromP);
                    break;
                }
            }

            return true;
        }

        public static Parameter? GetParameterByCategoryAndId(Document doc, int categoryId, int parameterId)
        {
            //Gets the first element in a category excluding an element type
            Element e = doc.NewCollector().OfCategory((BuiltInCategory)categoryId).WhereElementIsNotElementType().FirstElement();
            // Casts both ints to Revit ids. An instance is tried first, so instance parameters are
            // found without touching the type.
            if(e != null)
            {
                Parameter? p = e.GetParameterById(parameterId);
                if(p == null) //If we cant find the parameter this way (e.g. Type Parameter), then use element type instead.
                {
                    e = doc.NewCollector().OfCategory((BuiltInCategory)categoryId).WhereElementIsElementType().FirstElement();
                    // The null-conditional covers a category that has no element types, and in
                    // that case the result is null.
                    p = e?.GetParameterById(parameterId);
                }

                return p;
            }

            // Reached only when the category has no instances. The type fallback is not tried in
            // that case.
            return null;
        }
    }
}
