namespace Org.BouncyCastle.Crypto.Modes.Gcm
{
    /// <summary>
    /// Interface for multiplication in GF(2^128).
    /// </summary>
    /// <remarks>By default in GCM bytes are on the wire as if they are bit-reversed. This
    /// multiplier works with the endianness correction already done in the fields involved.
    /// </remarks>
    public interface IGcmMultiplier
    {
        /// <summary>
        /// Sets the value of H.
        /// </summary>
        /// <param name="H">the basis for the calculation of powers of H.</param>
        void Init(byte[] H);

        /// <summary>
        /// Process the given value as multiplication by H.
        /// </summary>
        /// <remarks>
        /// <c>x</c> should be treated as if GCM byte ordering had been applied on input,
        /// and will still be treated as such on return.</remarks>
        /// <param name="x">the value to be multiplied by H.</param>
        void MultiplyH(byte[] x);
    }
}
