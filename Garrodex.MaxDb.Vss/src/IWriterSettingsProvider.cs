/*
 * Returns an IWriterSettings, and SaveSettings takes no settings argument.
 */
namespace Garrodex.MaxDb.Vss
{
    public interface IWriterSettingsProvider
    {
        IWriterSettings GetSettings();

        void SaveSettings();
    }
}
