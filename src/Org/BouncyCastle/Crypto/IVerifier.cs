/*
 * Checks a whole array or a slice given by offset and length; either may throw CryptoException.
 */
namespace Org.BouncyCastle.Crypto
{
	public interface IVerifier
	{
		/// <exception cref="CryptoException"/>
		bool IsVerified(byte[] data);
		
        /// <exception cref="CryptoException"/>
        bool IsVerified(byte[] source, int off, int length);

	}
}
