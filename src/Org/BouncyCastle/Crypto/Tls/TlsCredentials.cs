/*
 * Base credentials interface holding just a certificate, extended by the agreement and encryption
 * credentials.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
	public interface TlsCredentials
	{
	    /// <returns><see cref="Certificate"/></returns>
        Certificate Certificate { get; }
	}
}
