using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RalveZo.Revit.Extensions
{
    public static class CollectorExtensions
    {
        /// <summary>The collected elements of the class, typed as it.</summary>
        public static IEnumerable<T> OfClass<T>(this FilteredElementCollector collector) where T : Element =>
            collector.OfClass(typeof(T)).Cast<T>();
    }
}
