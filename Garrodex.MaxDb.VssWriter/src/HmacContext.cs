internal sealed partial class HmacContext
{
    private readonly int _hashSize;
    private readonly int _blockSize;
    private HashAlgorithmInstance _innerHash;
    private HashAlgorithmInstance _outerHash;
    private readonly byte[] _keyBlock;
    private readonly byte[] _outerBuffer;
    /// <summary>
    /// Separate hash instance, used here only to read the hash and block sizes.
    /// </summary>
    private readonly HashAlgorithmInstance _hash = new HashAlgorithmInstance();

    public HmacContext()
    {
        _hashSize = _hash.GetHashSize();
        _blockSize = _hash.GetBlockSize();
        // The key block is one hash block long, and the outer buffer holds a block followed by a
        // hash; for example, a 64-byte block and 32-byte hash give 96 bytes.
        _keyBlock = new byte[_blockSize];
        _outerBuffer = new byte[_blockSize + _hashSize];
    }
}
