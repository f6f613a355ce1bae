/*
 * Records passed over the messenger when the selected database or session changes.
 */
using MaxDb.Vss.LogViewer.Model;

// ReSharper disable once CheckNamespace

namespace MaxDb.Vss.LogViewer.ViewModel;

public sealed record CurrentDatabaseChangedMessage(string DatabaseName);

public sealed record CurrentSessionChangedMessage(SessionLogModel? Session);
