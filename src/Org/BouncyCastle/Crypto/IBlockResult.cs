/*
 * Collect returns a new array, or copies into a caller buffer at an offset.
 */
namespace Org.BouncyCastle.Crypto
{
    public interface IBlockResult
    {
        byte[] Collect();
        int Collect(byte[] destination, int offset);
    }
}
