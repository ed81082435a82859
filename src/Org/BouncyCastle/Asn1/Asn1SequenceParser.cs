namespace Org.BouncyCastle.Asn1
{
	/// <summary>
	/// Basic Definition of an ASN.1 SEQUENCE parser.
	/// </summary>
	public interface Asn1SequenceParser
		: IAsn1Convertible
	{
		/// <summary>
		/// This has the same ReadObject shape as the SET and application-specific parsers.
		/// </summary>
		IAsn1Convertible ReadObject();
	}
}
