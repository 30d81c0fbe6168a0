/*
 * Contract for a signer: it supplies the digest and signature algorithm OID, signs input bytes
 * with property text, and returns seal bytes and the signature kind.
 */
using BouncyCastle.PRINERA.Core.Signs;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;

namespace BouncyCastle.PRINERA.Sign
{
    public interface IExtendSignatureContainer
    {
        IDigest GetDigest();
        DerObjectIdentifier GetSignAlgOID();
        byte[] Sign(byte[] inData, string propertyInfo);
        byte[] GetSeal();
        SignType GetSignType();
    }
}
