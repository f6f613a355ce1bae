/// <summary>
/// Holds a pair of integer positions, Start and End, as mutable fields.
/// </summary>
internal struct Bounds
{
    public int Start;
    public int End;
}
