/*
 * Disposable stream with byte access by position, reading through out and updating through ref.
 */
using System;

internal interface IByteStream : IDisposable
{
    void TryReadByte(int position, out byte value);
    void UpdateByte(int position, ref byte value);
}
