/*
 * Unit choice for file sizes; GetFileSize uses MB unless another unit is passed.
 */
namespace Garrodex.MaxDb.Vss
{
    public enum FileSizeType 
    {
        MB, GB
    }
}
