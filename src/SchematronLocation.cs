/*
 * Rewrites schematron location paths from Clark notation into prefixed XPath, using a regex over
 * each Q{uri} step and a fixed namespace-to-prefix table.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ZatcaCLR
{
    public static class SchematronLocation
    {
        private static readonly Dictionary<string, string> Prefixes = new Dictionary<string, string>
        {
            { "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2", "" },
            { "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2", "cac:" },
            { "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2", "cbc:" },
            { "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2", "ext:" },
        };

        /// <summary>
        /// Turns each Q{uri}name step into prefix:name; a namespace without a known prefix keeps its
        /// Clark notation.
        /// </summary>
        public static string ConvertClarkNotationToXPath(string location)
        {
            // For example,
            // "/Q{urn:oasis:names:specification:ubl:schema:xsd:Invoice-2}Invoice[1]/Q{urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2}ID[1]"
            // becomes "/Invoice[1]/cbc:ID[1]", because the Invoice namespace maps to an empty
            // prefix; [^}]* stops at the first closing brace.
            return Regex.Replace(location, @"Q\{([^}]*)\}", match =>
                Prefixes.TryGetValue(match.Groups[1].Value, out string prefix) ? prefix : match.Value);
        }
    }
}
