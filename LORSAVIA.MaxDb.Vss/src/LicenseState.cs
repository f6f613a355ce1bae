namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// Represents MaxDB license states.
    /// </summary>
    public enum LicenseState
    {
        /// <summary>
        /// License is valid.
        /// </summary>
        Valid,

        /// <summary>
        /// License has expired.
        /// </summary>
        Expired,

        /// <summary>
        /// License is invalid.
        /// </summary>
        Invalid,

        /// <summary>
        /// License is valid but there is no corresponding license file installed.
        /// </summary>
        ActivationRequired
    }
}
