/*
 * Same members as ISignatureFactory, used for verification instead of signing.
 */
namespace Org.BouncyCastle.Crypto
{
    public interface IVerifierFactory
    {
        object AlgorithmDetails { get; }

        IStreamCalculator CreateCalculator();
    }
}
