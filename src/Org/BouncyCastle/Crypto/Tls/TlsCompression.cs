using System.IO;

namespace Org.BouncyCastle.Crypto.Tls
{
    /// <remarks>Generic TLS 1.0-1.2 / SSLv3 compression.</remarks>
    public interface TlsCompression
    {
        /// <exception cref="IOException"/>
        System.IO.Stream Compress(System.IO.Stream output);

        /// <exception cref="IOException"/>
        System.IO.Stream Decompress(System.IO.Stream output);
    }
}
