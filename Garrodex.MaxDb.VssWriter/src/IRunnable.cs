/// <summary>
/// Represents one unit of work run through a parameterless, void Execute.
/// </summary>
internal interface IRunnable
{
    void Execute();
}
