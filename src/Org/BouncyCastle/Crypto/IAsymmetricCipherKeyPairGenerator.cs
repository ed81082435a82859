namespace Org.BouncyCastle.Crypto
{
    /// <summary>
    ///  interface that a public/private key pair generator should conform to.
    /// </summary>
    public interface IAsymmetricCipherKeyPairGenerator
    {
        /// <summary>
        /// Intialise the key pair generator.
        /// </summary>
        /// <param name="parameters">The parameters the key pair is to be initialised with.</param>
        void Init(KeyGenerationParameters parameters);

        /// <summary>
        /// Return an AsymmetricCipherKeyPair containing the generated keys.
        /// </summary>
        /// <returns>An <see cref="AsymmetricCipherKeyPair"/> containing the keys.</returns>
        AsymmetricCipherKeyPair GenerateKeyPair();
    }
}
