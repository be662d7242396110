using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZenlaLix.Dal.Attributes;

namespace ZenlaLix.Dal.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// The public properties of a model that hold its own data: scalar values that can be read and written,
        /// leaving out navigation properties and those marked <see cref="DoesNotMapToDBDataFieldAttribute" />.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetModelDataProperties(this Type type)
        {
            // Nullable types, enums and structs count as value types and are kept. Get-only
            // properties, indexers and reference types other than string and byte[] are dropped.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Where(p => p.PropertyType.IsValueType || p.PropertyType == typeof(string) || p.PropertyType == typeof(byte[]))
                .Where(p => p.GetCustomAttribute<DoesNotMapToDBDataFieldAttribute>() == null);
        }
    }
}
