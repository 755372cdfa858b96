/*
 * String helpers for document numbers, slicing and parsing. Every helper returns null, zero or an
 * empty sequence for a null input instead of throwing. The parsers return 0 or null when parsing
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Infra.TypeExtension
{
    public static class StringExtension
    {
        public static string RemoveNonNumericChars(this string value)
        {
            // char.IsDigit also accepts non-ASCII Unicode digits; "12.345-6" gives "123456".
            return value == null ? null : new string(value.Where(char.IsDigit).ToArray());
        }

        public static string DesformataCnpjCpf(this string cnpjCpf)
        {
            return cnpjCpf.RemoveNonNumericChars();
        }

        public static string Truncate(this string value, int tamanho)
        {
            // Truncate("abcdef", 3) gives "abc". A negative tamanho on a non-empty string throws
            // from Substring.
            return value == null || value.Length <= tamanho ? value : value.Substring(0, tamanho);
        }

        public static string Right(this string value, int tamanho)
        {
            // Right("00012345", 4) gives "2345"; a string already no longer than tamanho is
            // returned unchanged.
            return value == null || value.Length <= tamanho ? value : value.Substring(value.Length - tamanho);
        }

        public static int ToInt(this string value)
        {
            // Parses with the invariant culture, allowing a sign and surrounding whitespace;
            // empty, non-numeric or out-of-range text gives 0, which cannot be told apart from a
            // real 0.
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : 0;
        }

        public static long ToLong(this string value)
        {
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : 0;
        }

        public static IEnumerable<string> ToIEnumerable(this string value, int tamanho)
        {
            // Runs lazily, only when enumerated. It yields chunks of tamanho characters, and the
            // last may be shorter: "abcdefg" with 3 gives "abc", "def", "g".
            for (var i = 0; value != null && i < value.Length; i += tamanho)
                yield return value.Substring(i, Math.Min(tamanho, value.Length - i));
        }

        public static string ToSeparatedString<T>(this IEnumerable<T> values, string separador)
        {
            // A null sequence gives null; null items inside it become empty strings in
            // string.Join.
            return values == null ? null : string.Join(separador, values);
        }

        public static DateTime? ToDateTime(this string value, string formato)
        {
            // The text must match formato exactly, under the invariant culture; anything else
            // gives null.
            return DateTime.TryParseExact(value, formato, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data) ? data : (DateTime?)null;
        }

        public static DateTime? ToDateTime(this string value)
        {
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data) ? data : (DateTime?)null;
        }
    }
}
