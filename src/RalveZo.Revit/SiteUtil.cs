/*
 * Reads the project base point's E/W, N/S and Elev parameters into an XYZ. It returns null when
 * the document has no element in that category.
 */
using Autodesk.Revit.DB;

namespace RalveZo.Revit
{
    public static class SiteUtil
    {
        public static XYZ GetProjectBasePointXYZ(Document doc)
        {
            ElementCategoryFilter categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_ProjectBasePoint);
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            var baseElements = collector.WherePasses(categoryFilter).ToElements();
            XYZ offsetFromOrigin = null;

            //There is only one ProjectBasePoints in Revit document
            foreach (Element e in baseElements)
            {
                // Parameters are looked up by name, and the ParametersMap indexer throws when no
                // parameter has that name. AsDouble returns Revit internal units.
                var e_w_param = e.ParametersMap["E/W"];
                var easting_west = e_w_param.AsDouble();

                var n_s_param = e.ParametersMap["N/S"];
                var northing_south = n_s_param.AsDouble();

                var e_param = e.ParametersMap["Elev"];
                var elevation = e_param.AsDouble();
                // Each pass overwrites the result, so if several elements matched, the last one
                // would win.
                offsetFromOrigin = new XYZ(easting_west, northing_south, elevation);
            }

            return offsetFromOrigin;
        }
    }
}
