/*
 * Extends TlsCredentials, which exposes a certificate, with one method that turns the peer's
 * public key into agreement bytes; that method may throw IOException.
 */
using System.IO;

using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Agreement.Srp;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities;

namespace Org.BouncyCastle.Crypto.Tls
{
    public interface TlsAgreementCredentials
        : TlsCredentials
    {
        /// <exception cref="IOException"/>
        byte[] GenerateAgreement(AsymmetricKeyParameter peerPublicKey);
    }
}
