namespace Org.BouncyCastle.Crypto.Tls
{
    /// <remarks>A generic interface for encryption credentials to be used by a TLS client.</remarks>
    public interface TlsEncryptionCredentials : TlsCredentials
    {
        /// <exception cref="IOException"/>
        byte[] DecryptPreMasterSecret(byte[] encryptedPreMasterSecret);
    }
}
