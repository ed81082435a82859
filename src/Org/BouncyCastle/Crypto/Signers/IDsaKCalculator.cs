using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace Org.BouncyCastle.Crypto.Signers
{
    /// <summary>
    /// Check IsDeterministic to pick the right Init: the random form takes a SecureRandom, and the
    /// deterministic form takes the private value d and the message. Call Init before NextK.
    /// </summary>
    public interface IDsaKCalculator
    {
        /// <summary>
        /// Return <code>true</code> if this calculator is deterministic, <code>false</code> otherwise.
        /// </summary>
        /// <returns><code>true</code> if deterministic, otherwise <code>false</code>.</returns>
        bool IsDeterministic { get; }

        /// <summary>
        /// Non-deterministic initialiser.
        /// </summary>
        /// <param name="n">the order of the DSA group.</param>
        /// <param name="random">a source of randomness.</param>
        void Init(BigInteger n, SecureRandom random);

        /// <summary>
        /// Deterministic initialiser.
        /// </summary>
        /// <param name="n">the order of the DSA group.</param>
        /// <param name="d">the DSA private value.</param>
        /// <param name="message">the message being signed.</param>
        void Init(BigInteger n, BigInteger d, byte[] message);

        /// <summary>
        /// Return the next valid value of K.
        /// </summary>
        /// <returns>a K value.</returns>
        BigInteger NextK();
    }
}
