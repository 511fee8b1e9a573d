/*
 * Screens text for SQL-like punctuation and keywords; null or empty input passes.
 */
using System.Text.RegularExpressions;

namespace MyMemory.Engine
{
    public static class Validation
    {
        public static bool IsSafeString(string input)
        {
            if (string.IsNullOrEmpty(input))
                return true;

            // Keywords match only as whole words and ignore case: "DROP table" fails, while
            // "dropdown" passes.
            var sqlInjectionPattern = new Regex(@"[;""]|--|/\*|\*/|\bxp_|\b(exec|drop|insert|delete|truncate|alter|create|grant|revoke)\b", RegexOptions.IgnoreCase);

            return !sqlInjectionPattern.IsMatch(input);
        }
    }
}
