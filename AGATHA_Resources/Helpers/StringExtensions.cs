using System;
using System.Linq;

namespace AGATHA_Resources.Helpers
{
    /// <summary>
    /// String comparisons and checks used by the view models.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Gets whether the two strings are equal, ordinal and ignoring case; two nulls are equal.
        /// </summary>
        public static bool EqualsOrdinalIngnorCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets whether every character is a US English (ASCII) character.
        /// </summary>
        public static bool IsEnglish(this string value)
        {
            return value.All(c => c <= 127);
        }
    }
}
