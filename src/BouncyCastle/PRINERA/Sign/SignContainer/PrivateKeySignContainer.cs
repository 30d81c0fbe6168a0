/*
 * Produces an SES V4 seal signature in software: the seal, signer certificate and SM2 private key
 * are fixed at construction, and every Sign call reuses them.
 */
using BouncyCastle.PRINERA.Core.Signs;
using BouncyCastle.PRINERA.GM.SES.V4;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using OFDSignature.PRINERA.GM.SES.V4;
using System;

namespace BouncyCastle.PRINERA.Sign.SignContainer
{
    public class PrivateKeySignContainer : IExtendSignatureContainer
    {
        private AsymmetricKeyParameter privateKey;
        private SESeal seal;
        private X509Certificate certificate;

        public PrivateKeySignContainer(AsymmetricKeyParameter privateKey, X509Certificate certificate, SESeal seal) {
            this.privateKey = privateKey;
            this.certificate = certificate;
            this.seal = seal;
        }

        public IDigest GetDigest() {
            return DigestUtilities.GetDigest("SM3");
        }

        public byte[] GetSeal() {
            return seal.GetEncoded();
        }

        public DerObjectIdentifier GetSignAlgOID() {
            return GMObjectIdentifiers.sm2sign_with_sm3;
        }

        public SignType GetSignType() {
            return SignType.Seal;
        }

        /// <summary>
        /// A null inData fails at inData.Length. The TBS_Sign binds the 32-byte SM3 hash of inData,
        /// not inData itself.
        /// </summary>
        public byte[] Sign(byte[] inData, string propertyInfo) {
            IDigest digest =  GetDigest();
            digest.BlockUpdate(inData, 0, inData.Length);
            byte[] hashBytes = new byte[digest.GetDigestSize()];
            digest.DoFinal(hashBytes, 0);
            // TimeInfo takes the local clock at call time, so two Sign calls over the same data
            // yield different TBS_Sign encodings.
            TBS_Sign tbs_sign = new TBS_Sign() {
                Version = SES_Header.V4,
                Seal = seal,
                TimeInfo = new DerGeneralizedTime(DateTime.Now),
                DataHash = new DerBitString(hashBytes),
                PropertyInfo = new DerIA5String(propertyInfo)
            };
            // The private key signs the DER encoding of the whole TBS_Sign, not the hash alone;
            // GetEncoded is called twice and must give the same bytes both times for the length to
            // match.
            ISigner signer = SignerUtilities.GetSigner("SM3withSM2");
            signer.Init(true, privateKey);
            signer.BlockUpdate(tbs_sign.GetEncoded(), 0, tbs_sign.GetEncoded().Length);
            // The certificate goes in as its DER bytes wrapped in an octet string.
            SES_Signature ses_Signature = new SES_Signature() {
                ToSign = tbs_sign,
                Cert = new DerOctetString(certificate.GetEncoded()),
                Signature = new DerBitString(signer.GenerateSignature()),
                SignatureAlgID = GMObjectIdentifiers.sm2sign_with_sm3
            };
            return ses_Signature.GetEncoded();
        }
    }
}
