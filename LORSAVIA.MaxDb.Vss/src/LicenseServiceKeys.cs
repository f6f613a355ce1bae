namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// Names of the elements under /license/data of a license file, and the format of its expiration date.
    /// </summary>
    public static class LicenseServiceKeys
    {
        public const string InstanceKeyKey = "InstanceKey";
        public const string ExpirationDateKey = "ExpirationDate";
        public const string ExpirationDateFormat = "yyyy-MM-dd";
        public const string EditionKey = "Edition";
        public const string ActivationKeyKey = "ActivationKey";
        public const string IdentifierKey = "Identifier";
    }
}
