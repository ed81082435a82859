/*
 * Receives the server certificate and supplies client credentials; receiving the certificate may
 * throw IOException.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
    public interface TlsAuthentication
    {
        /// <exception cref="IOException"/>
        void NotifyServerCertificate(Certificate serverCertificate);

        TlsCredentials GetClientCredentials(TlsContext context, CertificateRequest certificateRequest);
    }
}
