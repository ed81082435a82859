namespace Org.BouncyCastle.Asn1
{
	/// <summary>
	/// Basic definition of an ASN1 SET PARSER.
	/// </summary>
	public interface Asn1SetParser
		: IAsn1Convertible
	{
		/// <summary>
		/// Each object read can give an Asn1Object through ToAsn1Object.
		/// </summary>
		IAsn1Convertible ReadObject();
	}
}
