/*
 * Gives algorithm details and creates stream calculators, the same shape as IVerifierFactory.
 */
namespace Org.BouncyCastle.Crypto
{
    public interface ISignatureFactory
    {
        object AlgorithmDetails { get; }

        IStreamCalculator CreateCalculator();
    }
}
