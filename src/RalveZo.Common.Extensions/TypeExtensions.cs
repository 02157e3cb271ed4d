using System;
using System.Collections.Generic;

namespace RalveZo.Common.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// True for a type that can be constructed: a class or struct that is neither abstract nor an interface nor an open generic.
        /// </summary>
        public static bool IsConcrete(this Type type) => !type.IsAbstract && !type.IsInterface && !type.ContainsGenericParameters;

        /// <summary>
        /// The type itself, then each of its base types up the chain.
        /// </summary>
        public static IEnumerable<Type> WithBaseTypes(this Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
                yield return t;
        }
    }

    public static class EnumerableExtensions
    {
        public static IEnumerable<T> Append<T>(this IEnumerable<T> source, IEnumerable<T> items)
        {
            foreach (var item in source)
                yield return item;
            foreach (var item in items)
                yield return item;
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// True for text that parses as a GUID, or as a Revit unique id (a GUID with an element-id suffix).
        /// </summary>
        public static bool IsGuidFormat(this string text) =>
            !string.IsNullOrEmpty(text) && text.Length >= 36 && Guid.TryParse(text.Substring(0, 36), out _);
    }
}
