/*
 * Lets reflection-based copying ignore members marked with SkipPropertyAttribute; both helpers
 * return the type's public members minus any that carry it, inherited attributes included.
 */
using System;
using System.Linq;
using System.Reflection;

namespace OBMETIA.Tools
{
    /// <summary>
    /// Only properties and fields are filtered by these helpers.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class SkipPropertyAttribute : Attribute
    { }

    public static class TypeExtensions
    {
        public static PropertyInfo[] GetFilteredProperties(this Type type)
        {
            return type.GetProperties().Where(pi => pi.GetCustomAttributes(typeof(SkipPropertyAttribute), true).Length == 0).ToArray();
        }

        public static FieldInfo[] GetFilteredFields(this Type type)
        {
            return type.GetFields().Where(pi => pi.GetCustomAttributes(typeof(SkipPropertyAttribute), true).Length == 0).ToArray();
        }
    }
}
