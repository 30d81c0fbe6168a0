/*
 * Contract for checking signedValue against tbsContent, given the signature kind and algorithm
 * name.
 */
using BouncyCastle.PRINERA.Core.Signs;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;

namespace BouncyCastle.PRINERA.Sign.Verify
{
    public interface ISignedDataValidateContainer
    {
        void Validate(SignType type, string signAlgName, byte[] tbsContent, byte[] signedValue);
    }
}
