/*
 * A byte-array slice whose UTC expiry defaults to one tick after construction.
 */
using System;

internal sealed class TimedBuffer
{
    public byte[] Buffer;
    public int Offset;
    public int Length;
    public DateTime Expiry = DateTime.UtcNow.AddTicks(1);
}
