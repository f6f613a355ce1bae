/// <summary>
/// Form model with ten nullable fields: name, host, port, user name, password, a root flag, and
/// session, database, credential and channel names.
/// </summary>
internal sealed class ServerSettingsModel : FormModelBase
{
    private string? _name;
    private string? _host;
    private string? _userName;
    private string? _password;
    private int? _port;
    private bool? _useRoot;
    private string? _sessionName;
    private string? _databaseName;
    private string? _credentialName;
    private string? _channelName;
}
