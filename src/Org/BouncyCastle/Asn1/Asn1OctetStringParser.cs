/*
 * Exposes an octet string's contents as a Stream, alongside ASN.1 conversion.
 */
using System.IO;

namespace Org.BouncyCastle.Asn1
{
	public interface Asn1OctetStringParser
		: IAsn1Convertible
	{
		Stream GetOctetStream();
	}
}
