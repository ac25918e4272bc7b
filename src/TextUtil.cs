/*
 * Text normalization used for cache keys: lower case, accents stripped, and every character the
 * allowed-chars pattern does not match replaced.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Mirinex
{
    public static class TextUtil
    {
        /// <summary>
        /// Matches one allowed character: a-z, 0-9 and the separators _ - . :
        /// </summary>
        public const string DefaultAllowedCharsRegexForNormalizatedIdentifier = "^[a-z0-9_\\-.:]$";

        /// <summary>
        /// Example: "Users Ä:1" with the default pattern and "_" gives "users_a:1".
        /// </summary>
        public static string NormalizeToPureTextLower(string text, string allowedChars, string replacement)
        {
            var sb = new StringBuilder();
            foreach (var c in text.ToLowerInvariant().Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                    continue;
                if (Regex.IsMatch(c.ToString(), allowedChars))
                    sb.Append(c);
                else
                    sb.Append(replacement);
            }
            return sb.ToString();
        }
    }
}
