/*
 * Supplies client TLS credentials for a context and a certificate request, with the same signature
 * as TlsAuthentication.GetClientCredentials.
 */
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;

namespace Org.BouncyCastle.Crypto.Tls
{
    public interface IClientCredentialsProvider
    {
        TlsCredentials GetClientCredentials(TlsContext context, CertificateRequest certificateRequest);
    }
}
