namespace LORSAVIA.MaxDb.Vss
{
    /// <summary>
    /// Represents a provider for <see cref="IWriterSettings" />.
    /// </summary>
    public interface IWriterSettingsProvider
    {
        /// <summary>
        /// Returns settings.
        /// </summary>
        /// <returns>Writer settings.</returns>
        IWriterSettings GetSettings();

        /// <summary>
        /// Saves updated settings.
        /// </summary>
        void SaveSettings();
    }
}
