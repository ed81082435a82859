using Org.BouncyCastle.Math;

namespace Org.BouncyCastle.Crypto
{
 	/// <summary>
 	/// interface for classes implementing the Diffie-Hellman basic agreement algorithm.
 	/// </summary>
 	public interface IBasicAgreement
 	{
 		/// <summary>
 		/// initialise the agreement engine.
 		/// </summary>
 		void Init(ICipherParameters parameters);
 
 		/// <summary>
 		/// return the field size for the agreement algorithm in bytes.
 		/// </summary>
 		int GetFieldSize();
 
 		/// <summary>
 		/// a shared secret agreed between two parties
 		/// </summary>
 		/// <param name="pubKey">the public key of the other party</param>
 		BigInteger CalculateAgreement(ICipherParameters pubKey);
 	}
}
