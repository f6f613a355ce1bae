/// <summary>
/// Supplies an IValueSource through its single GetValueSource method, without taking any arguments.
/// </summary>
internal interface IHandleProvider
{
    IValueSource GetValueSource();
}
