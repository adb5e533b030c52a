using System;
using System.Globalization;
using System.Linq;

namespace Infra.TypeExtension
{
    public static class StringExtension
    {
        public static string RemoveNonNumericChars(this string value)
        {
            return value == null ? null : new string(value.Where(char.IsDigit).ToArray());
        }

        /// <summary>
        /// Reads NF-e decimal text, which always has a dot as separator, whatever the current
        /// culture. Null gives 0.
        /// </summary>
        public static decimal ConvertToDecimal(this string value)
        {
            return value == null ? 0m : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The last <paramref name="length"/> characters, or the whole text when it is shorter.
        /// </summary>
        public static string Right(this string value, int length)
        {
            return value.Length <= length ? value : value.Substring(value.Length - length);
        }

        public static int ToInt(this string value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }
}
