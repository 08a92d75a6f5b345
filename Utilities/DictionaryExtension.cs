/*
 * Copies an object's public instance properties, then its public instance fields, by reflection
 * into a new name-to-value dictionary.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Utilities
{
    public static class DictionaryExtension
    {
        /// <summary>
        /// The public properties and fields of an object by name, in declaration order.
        /// </summary>
        public static Dictionary<string, object> DictionaryFromType(object obj)
        {
            var dictionary = new Dictionary<string, object>();
            // A null object gives an empty dictionary instead of throwing.
            if (obj == null) return dictionary;
            // Indexers are skipped because GetValue without index arguments would throw for them.
            foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (property.GetIndexParameters().Length == 0)
                    dictionary[property.Name] = property.GetValue(obj);
            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                dictionary[field.Name] = field.GetValue(obj);
            return dictionary;
        }
    }
}
