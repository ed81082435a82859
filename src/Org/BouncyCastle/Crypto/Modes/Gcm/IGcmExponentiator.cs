namespace Org.BouncyCastle.Crypto.Modes.Gcm
{
    /// <summary>
    /// Interface for exponentiating and inverting elements in GF(2^m).
    /// </summary>
    public interface IGcmExponentiator
    {
        /// <summary>
        /// Initializes this exponentiator.
        /// </summary>
        /// <param name="x">The element to exponentiate.</param>
        void Init(
            byte[] x);

        /// <summary>
        /// Exponentiates the element with a long.
        /// </summary>
        /// <param name="pow">The exponent for the exponentiation.</param>
        /// <param name="output">The output block.</param>
        void ExponentiateX(long pow, byte[] output);
    }
}
