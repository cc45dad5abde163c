using System;
using System.Reflection;

namespace AGATHA_Library
{
    /// <summary>
    /// Extension methods for enum members.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Gets the attribute of type <typeparamref name="T"/> declared on the enum member, or null
        /// when the member has none.
        /// </summary>
        public static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>();
        }
    }
}
