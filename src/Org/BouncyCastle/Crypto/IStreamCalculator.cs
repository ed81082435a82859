using System.IO;

namespace Org.BouncyCastle.Crypto
{
    /// <summary>Base interface for a calculator to calculate a piece of data as a stream.</summary>
    public interface IStreamCalculator
    {
        /// <summary>
        /// Write all input to this stream before calling GetResult, which covers only what has
        /// accumulated.
        /// </summary>
        Stream Stream { get; }

        /// <summary>Return a result for the data accumulated in the underlying stream.</summary>
        /// <returns>A result representing whatever calculation is being done.</returns>
        object GetResult();
    }
}
