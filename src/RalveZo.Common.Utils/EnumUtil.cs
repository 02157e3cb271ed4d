using System;
using System.ComponentModel;
using System.Linq;

namespace RalveZo.Common.Utils
{
    public static class EnumUtil
    {
        /// <summary>
        /// The value's [Description] text, or its name where it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().FirstOrDefault();
            return attribute?.Description ?? value.ToString();
        }

        /// <summary>The same, called with the enum's type named.</summary>
        public static string GetDescription<T>(this T value) where T : Enum => GetDescription((Enum)value);
    }
}
