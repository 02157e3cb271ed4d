using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RalveZo.Revit.Collection
{
    public static class LinkUtil
    {
        /// <summary>
        /// The link instance a linked element's name points at ("LinkTitle@LinkInstanceId"), or null.
        /// </summary>
        public static RevitLinkInstance GetLinkInstanceFromString(Document doc, string linkTitleAndId)
        {
            var at = linkTitleAndId?.LastIndexOf('@') ?? -1;
            return at >= 0 && long.TryParse(linkTitleAndId.Substring(at + 1), out var id) ? doc.GetElement(new ElementId(id)) as RevitLinkInstance : null;
        }
    
        /// <summary>
        /// The instances of the link type of that name.
        /// </summary>
        public static List<RevitLinkInstance> GetLinkInstancesFromString(Document doc, string linkTypeName) =>
            new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>()
                .Where(i => doc.GetElement(i.GetTypeId())?.Name == linkTypeName).ToList();
    }
}
