using Org.BouncyCastle.Math;

namespace Org.BouncyCastle.Crypto
{
    /**
     * The base for Signers on BigIntegers.
     */
    public interface IDsa
    {
        /// <summary>
        /// Return the name of the algorithm the signer implements.
        /// </summary>
        /// <returns>the name of the algorithm the signer implements.</returns>
        string AlgorithmName {get;}

        /// <summary>
        /// Initialise the signer for signing or verification.
        /// </summary>
        /// <param name="forSigning">
        /// true if for signing, false otherwise.
        /// </param>
        /// <param name="parameters">
        /// necessary parameters.
        /// </param>
        void Init(
            bool				forSigning,
            ICipherParameters	parameters);

        /**
         * generate a signature for the given message using the key we were
         * initialised with. For conventional DSA the message should be a SHA-1
         * hash of the message of interest.
         *
         * @param message  the message that will be verified later.
         */
        BigInteger[] GenerateSignature(
            byte[] message);

        /// <summary>
        /// return true if the signature represented by r and s is a valid one
        /// for the message.
        /// </summary>
        /// <remarks>
        /// For conventional DSA the message should be a SHA-1 hash of the
        /// message of interest.
        /// </remarks>
        /// <param name="message">the message that was supposed to have been signed.</param>
        /// <param name="r">the r signature value.</param>
        /// <param name="s">the s signature value.</param>
        bool VerifySignature(
            byte[]		message,
            BigInteger	r,
            BigInteger	s);
    }
}
