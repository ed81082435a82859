/*
 * Builds a verifier factory from untyped algorithm details passed in as object.
 */
namespace Org.BouncyCastle.Crypto
{
    public interface IVerifierFactoryProvider
    {
        IVerifierFactory CreateVerifierFactory(object algorithmDetails);
    }
}
