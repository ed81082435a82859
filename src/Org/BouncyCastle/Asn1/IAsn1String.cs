/*
 * Its single member returns a string form of an ASN.1 value.
 */
namespace Org.BouncyCastle.Asn1
{
    public interface IAsn1String
    {
        string GetString();
    }
}
