/*
 * Contract to save writer settings per channel name and to try getting them for a channel and
 * credential name, with an error on failure.
 */
using Garrodex.MaxDb.Vss;

internal interface IWriterConfigurator
{
    void SaveWriterSettings(string channelName, WriterSettings settings);

    bool TryGetWriterSettings(WriterSettings settings, string channelName, string credentialName, out string error);
}
