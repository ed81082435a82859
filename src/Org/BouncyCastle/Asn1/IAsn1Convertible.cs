/*
 * Base of the five ASN.1 parser interfaces here, each convertible to Asn1Object.
 */
namespace Org.BouncyCastle.Asn1
{
	public interface IAsn1Convertible
	{
		Asn1Object ToAsn1Object();
	}
}
