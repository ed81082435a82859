using System;

namespace Org.BouncyCastle.Crypto
{
    /// <summary>
    /// When HasFullMessage is false, GetRecoveredMessage gives only part of the message or null, so
    /// verifying still needs the rest of the message.
    /// </summary>
    public interface ISignerWithRecovery
        : ISigner
    {
        /// <summary>True if the signer has recovered the full message as part of signature verification.</summary>
        bool HasFullMessage();

        /// <summary>Returns a reference to what message was recovered (if any).</summary>
        /// <returns>The full/partial message recovered, or null.</returns>
        byte[] GetRecoveredMessage();

        /// <summary>Perform an update with the recovered message before adding any other data. This must
        /// be the first update method called, and calling it will result in the signer assuming that further
        /// calls to update will include message content past what is recoverable.</summary>
        /// <param name="signature">The signature that we are in the process of verifying.</param>
        /// <exception cref="InvalidOperationException">If this call follows a previous call to update..</exception>
        void UpdateWithRecoveredMessage(byte[] signature);
    }
}
