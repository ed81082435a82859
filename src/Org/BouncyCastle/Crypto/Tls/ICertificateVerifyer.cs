/*
 * Judges a certificate chain against the target Uri, returning true when it is valid.
 */
using System;

using Org.BouncyCastle.Asn1.X509;

namespace Org.BouncyCastle.Crypto.Tls
{
    public interface ICertificateVerifyer
    {
        bool IsValid(Uri targetUri, X509CertificateStructure[] certs);
    }
}
