/*
 * Adds ReadObject to IAsn1Convertible, as the sequence and set parsers do.
 */
namespace Org.BouncyCastle.Asn1
{
	public interface IAsn1ApplicationSpecificParser
		: IAsn1Convertible
	{
		IAsn1Convertible ReadObject();
	}
}
