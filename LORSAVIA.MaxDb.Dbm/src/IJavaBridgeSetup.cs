/*
 * Settings that JavaDbmBridge.Setup passes to the Java bridge it creates.
 */
namespace LORSAVIA.MaxDb.Dbm
{
    public interface IJavaBridgeSetup
    {
        string JavaHome { get; }
        bool Verbose { get; }
        string DbClientPath { get; }
    }
}
