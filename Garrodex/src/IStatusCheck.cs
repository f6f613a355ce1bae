/// <summary>
/// Contract that reports two booleans: whether something is available and whether it is healthy.
/// </summary>
internal interface IStatusCheck
{
    bool IsAvailable();

    bool IsHealthy();
}
