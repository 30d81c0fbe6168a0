/*
 * Contract for an application-specific ASN.1 parser whose ReadObject returns contained objects.
 */
namespace Org.BouncyCastle.Asn1
{
    public interface IAsn1ApplicationSpecificParser : IAsn1Convertible
    {
        IAsn1Convertible ReadObject();
    }
}
