using System.Text.RegularExpressions;

namespace GALMEZA
{
    public static class Utils
    {
        /// <summary>
        /// Removes every bracketed part with the spaces before it: "Pine (3)" and "Wolf(Clone)" give
        /// "Pine" and "Wolf", "500 Gold (My Game)" gives "500 Gold".
        /// </summary>
        public static string RemoveBracketsInText(this string text)
        {
            return Regex.Replace(text, @"\s*\([^)]*\)", string.Empty).Trim();
        }
    }
}
