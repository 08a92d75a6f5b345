using System;
using System.ComponentModel;
using System.Reflection;

namespace Utilities
{
    public static class EnumExtension
    {
        /// <summary>
        /// The text of the value's [Description] attribute, or the value's name where it has none.
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field?.GetCustomAttribute<DescriptionAttribute>();
            return attribute != null ? attribute.Description : value.ToString();
        }
    }
}
