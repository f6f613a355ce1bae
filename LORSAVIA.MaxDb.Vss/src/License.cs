/*
 * Parses license text made of key="value" lines into a dictionary and exposes named entries
 * through Has/value property pairs. The value getters throw KeyNotFoundException for a missing
 * key, so callers check the matching Has property first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LORSAVIA.MaxDb.Vss
{
    public class License
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public License(string licenseData)
        {
            if (string.IsNullOrWhiteSpace(licenseData)) {
                return;
            }
            foreach (var line in licenseData.Split('\n')) {
                var parts = line.Split('=');
                // Lines with no '=' or with several are skipped, so a value containing '=' is
                // dropped. For example, Edition="Pro" gives key Edition and value Pro.
                if (parts.Length != 2) {
                    continue;
                }

                var key = parts[0].Trim('"');
                var value = parts[1].Trim('"');
                // Add throws ArgumentException on a repeated key, so the whole constructor fails.
                properties.Add(key, value);
            }
        }

        /// <summary>
        /// Shared instance with no properties, which LicenseService recognises by reference.
        /// </summary>
        private static readonly License empty = new License(null);

        public static License Empty => empty;

        public IReadOnlyDictionary<string, string> Properties => properties;
        public string InstanceKey => properties[LicenseServiceKeys.InstanceKeyKey];
        public bool HasInstanceKey => properties.ContainsKey(LicenseServiceKeys.InstanceKeyKey);
        /// <summary>
        /// Parsed on every read with the exact format and the invariant culture; it throws
        /// FormatException when the stored text does not match.
        /// </summary>
        public DateTime ExpirationDate => DateTime.ParseExact(properties[LicenseServiceKeys.ExpirationDateKey], LicenseServiceKeys.ExpirationDateFormat, CultureInfo.InvariantCulture);
        public bool HasExpirationDate => properties.ContainsKey(LicenseServiceKeys.ExpirationDateKey);
        public string Edition => properties[LicenseServiceKeys.EditionKey];

        public bool HasEdition => properties.ContainsKey(LicenseServiceKeys.EditionKey);
        public string ActivationKey => properties[LicenseServiceKeys.ActivationKeyKey];
        public bool HasActivationKey => properties.ContainsKey(LicenseServiceKeys.ActivationKeyKey);
        public string Identifier => properties[LicenseServiceKeys.IdentifierKey];
        public bool HasIdentifier => properties.ContainsKey(LicenseServiceKeys.IdentifierKey);
    }
}
