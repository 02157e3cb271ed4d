using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Revit.Views {
    /// <summary>
    /// Finds view templates; only View elements whose IsTemplate is set are ever returned, and a
    /// model without templates gives an empty list.
    /// </summary>
    public static class ViewTemplateUtil
    {

        #region View Template Utilities

        /// <summary>
        ///     Get All View Templates in the model.
        /// </summary>
        /// <param name="doc">Document</param>
        /// <returns>Collection of all view templates in the model</returns>
        public static IList<View> GetAllViewTemplates(Document doc) {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            // The template test runs in memory, after the collector has returned every View in the
            // model.
            IList<View> viewTemplates = collector
                .OfClass(typeof (View))
                .Cast<View>()
                .Where(v => v.IsTemplate)
                .ToList();

            return viewTemplates;
        }

        /// <summary>
        ///     Get Plan View Templates
        /// </summary>
        /// <param name="doc">Document</param>
        /// <returns>Collection of Plan Views</returns>
        public static IList<View> GetPlanTemplates(Document doc) {
            return GetTemplateOfType(doc, "Floor Plan");
        }


        /// <summary>
        ///     Get Section View Templates
        /// </summary>
        /// <param name="doc">Document</param>
        /// <returns>Collection of Section Views</returns>
        public static IList<View> GetSectionTemplates(Document doc) {
            return GetTemplateOfType(doc, "Section");
        }


        /// <summary>
        ///     Get Elevation View Templates
        /// </summary>
        /// <param name="doc">Document</param>
        /// <returns>Collection of Elevations Views</returns>
        public static IList<View> GetElevationTemplates(Document doc) {
            return GetTemplateOfType(doc, "Elevation");
        }


        /// <summary>
        /// typeName is a prefix, not an exact name: every template whose VIEW_TYPE text starts with
        /// it is returned, so several view types can match one call.
        /// </summary>
        private static IList<View> GetTemplateOfType(Document doc, string typeName) {
            FilteredElementCollector collector = new FilteredElementCollector(doc);

            IList<View> returnTemplates = collector
                .OfClass(typeof (View))
                .WherePasses(MakeTypeFilter(typeName)) //Optimization Executes this filter first
                .Cast<View>()
                .Where(v => v.IsTemplate)
                .ToList();

            return returnTemplates;
        }


        /// <summary>
        /// The rule reads the VIEW_TYPE parameter and keeps elements whose value begins with
        /// beginsWith.
        /// </summary>
        private static ElementParameterFilter MakeTypeFilter(string beginsWith, bool caseSensitive = true) {
            FilterableValueProvider fvp = new ParameterValueProvider(new ElementId(BuiltInParameter.VIEW_TYPE));
            FilterRule fr = new FilterStringRule(fvp, new FilterStringBeginsWith(), beginsWith);
            ElementParameterFilter filter = new ElementParameterFilter(fr);
            return filter;
        }

        #endregion
    }
}
