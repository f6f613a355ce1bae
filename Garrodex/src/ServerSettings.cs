/// <summary>
/// Form model with seven nullable string fields; the port is kept as text, not a number.
/// </summary>
internal sealed class ServerSettings : FormModelBase
{
    private string? _name;
    private string? _host;
    private string? _port;
    private string? _database;
    private string? _user;
    private string? _password;
    private string? _description;
}
