namespace App.Rules
{
    using System.Text.RegularExpressions;

    internal static class Compactor
    {
        /// <summary>
        /// Drops the white space between tags.
        /// </summary>
        internal static string Compact(string xml)
        {
            return Regex.Replace(xml, @">\s+<", "><");
        }
    }
}
