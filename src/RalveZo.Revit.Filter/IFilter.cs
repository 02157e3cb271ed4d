using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RalveZo.Revit.Filter
{
    /// <summary>
    /// A filter of the older element filter: a single parameter filter or a set of them, applied in turn.
    /// </summary>
    public interface IFilter
    {
        IEnumerable<Element> FilterElements(IEnumerable<Element> elements);
    }
}
