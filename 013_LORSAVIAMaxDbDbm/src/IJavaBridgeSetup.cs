namespace LORSAVIA.MaxDb.Dbm
{
    /// <summary>
    /// DbClientPath may be null when no client jar lorsavia found.
    /// </summary>
    public interface IJavaBridgeSetup
    {
        string JavaHome { get; }
        bool Verbose { get; }
        string DbClientPath { get; }
    }
}
