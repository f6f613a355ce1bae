/*
 * Derives a requested number of bytes from a password, salt and iteration count. GetBytes keys the
 * HmacContext with the password and fills whole output-sized blocks through ComputeBlock, each
 * tagged with a 4-byte block counter. It then cuts the result to the requested length. Reset is
 * not supported.
 */
using System;
using System.Security.Cryptography;

internal sealed partial class Pbkdf2DeriveBytes : DeriveBytes
{
    private byte[] _password;
    private byte[] _salt;
    private int _iterations;
    private readonly byte[] _block;
    private readonly HmacContext _hmac = new HmacContext();

    public Pbkdf2DeriveBytes(byte[] password, byte[] salt, int iterations)
    {
        if (password == null)
            throw new ArgumentNullException(StringTable.Get(-855010552));
        if (salt == null)
            throw new ArgumentNullException(StringTable.Get(-855010557));
        if (iterations < 1)
            throw new ArgumentException(StringTable.Get(-855010434));

        // Cloned, so later changes to the caller's arrays do not alter the derived bytes.
        _password = (byte[])password.Clone();
        _salt = (byte[])salt.Clone();
        _iterations = iterations;
        _block = new byte[_hmac.GetOutputSize()];
    }

    public override byte[] GetBytes(int cb)
    {
        int hashSize = _hmac.GetOutputSize();
        // Ceiling division: with cb = 40 and hashSize = 32, (40 + 31) / 32 = 2 blocks, or 64
        // bytes, later cut to 40; cb = 0 gives zero blocks and an empty array.
        int blockCount = (cb + hashSize - 1) / hashSize;
        byte[] counter = new byte[4];
        byte[] result = new byte[blockCount * hashSize];
        int offset = 0;

        _hmac.SetKey(_password);

        for (int block = 1; block <= blockCount; block++)
        {
            // Increments the counter as a big-endian 32-bit number, carrying into lower-index
            // bytes on wrap, so the first block uses 00 00 00 01.
            int index = 3;
            while (++counter[index] == 0)
                index--;

            ComputeBlock(_salt, _iterations, counter, result, offset);
            offset += hashSize;
        }

        if (cb < result.Length)
        {
            byte[] truncated = new byte[cb];
            Buffer.BlockCopy(result, 0, truncated, 0, cb);
            result = truncated;
        }

        return result;
    }

    public override void Reset()
    {
        throw new NotSupportedException();
    }
}
