/*
 * Version-4 seals and seal signatures: encoding, reading back, signing in software and telling
 * the version.
 */
using BouncyCastle.PRINERA.GM.SES.Parse;
using BouncyCastle.PRINERA.GM.SES.V4;
using BouncyCastle.PRINERA.Sign.SignContainer;
using OFDSignature.PRINERA.GM.SES.V4;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Security;
using System;
using System.Text;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Builds version-4 seals in memory, encodes them to DER and parses them back with the
    /// library's GetInstance readers, checking that each field survives the round trip. MakeSeal
    /// supplies one fixed seal, and the tests vary only its certificate list. The signing tests
    /// pass that seal to PrivateKeySignContainer with a fresh SM2 key and certificate from
    /// TestKeys. The resulting signature is then checked independently with BouncyCastle's
    /// SM3withSM2 signer. VersionParser is expected to recognise both the seal and the signature
    /// encodings as V4 and to reject a bare three-element sequence.
    /// </summary>
    public class SealV4Tests
    {
        /// <summary>
        /// Only the certificate list type and the list itself vary between callers. The header,
        /// name, validity times, picture, certificate bytes and signed value are fixed so the tests
        /// can assert exact values after decoding. The times use the compact GeneralizedTime form,
        /// which the first test expects to read back unchanged.
        /// </summary>
        private static SESeal MakeSeal(DerInteger certListType, SES_CertList certList)
        {
            var property = new SES_ESPropertyInfo(new DerInteger(1), new DerUtf8String("合同专用章"), certListType, certList,
                new DerGeneralizedTime("20260101000000Z"), new DerGeneralizedTime("20260101000000Z"), new DerGeneralizedTime("20300101000000Z"));
            // Three bytes of picture data typed PNG; the round-trip test later reads Height back
            // as 30, the last argument here.
            var picture = new SES_ESPictureInfo(new DerIA5String("PNG"), new DerOctetString(new byte[] { 1, 2, 3 }), new DerInteger(40), new DerInteger(30));
            // Cert and SignedValue are arbitrary bytes: nothing here checks the seal's own
            // signature, only that its fields encode and decode.
            return new SESeal()
            {
                SealInfo = new SES_SealInfo(new SES_Header(SES_Header.V4, new DerIA5String("HT")), new DerIA5String("SEAL-1"), property, picture),
                Cert = new DerOctetString(new byte[] { 9, 9 }),
                SignAlgID = GMObjectIdentifiers.sm2sign_with_sm3,
                SignedValue = new DerBitString(new byte[] { 7, 7, 7 })
            };
        }

        [Fact]
        public void SealEncodesAndReadsBackFieldForField()
        {
            // Two one-byte certificates, so reading index 1 of the decoded list must yield {2},
            // which shows that order is kept.
            var certs = new CertInfoList().Add(new DerOctetString(new byte[] { 1 })).Add(new DerOctetString(new byte[] { 2 }));
            SESeal seal = MakeSeal(SES_ESPropertyInfo.CERLISTTYPTE, new SES_CertList(certs));

            // GetEncoded produces DER bytes, and GetInstance parses them back into a new SESeal.
            SESeal back = SESeal.GetInstance(seal.GetEncoded());

            // MakeSeal never passes an Id, so the "ES" read back here comes from SES_Header
            // itself.
            Assert.Equal("ES", back.SealInfo.Header.Id.GetString());
            Assert.Equal(4, back.SealInfo.Header.Version.Value.IntValue);
            Assert.Equal("HT", back.SealInfo.Header.Vid.GetString());
            Assert.Equal("SEAL-1", back.SealInfo.ESID.GetString());
            SES_ESPropertyInfo property = back.SealInfo.Property;
            Assert.Equal("合同专用章", property.Name.GetString());
            Assert.Equal(new byte[] { 2 }, property.CertList.Certs.Get(1).GetOctets());
            // With the certificate-list type, the digest-list branch of SES_CertList stays null
            // after decoding.
            Assert.Null(property.CertList.CertDigestList);
            Assert.Equal("20300101000000Z", property.ValidEnd.TimeString);
            Assert.Equal(new byte[] { 1, 2, 3 }, back.SealInfo.Picture.Data.GetOctets());
            Assert.Equal(30, back.SealInfo.Picture.Height.Value.IntValue);
            Assert.Equal(GMObjectIdentifiers.sm2sign_with_sm3, back.SignAlgID);
            Assert.Equal(new byte[] { 7, 7, 7 }, back.SignedValue.GetOctets());
            // A byte-for-byte equal re-encoding shows that parsing drops nothing the encoder
            // wrote.
            Assert.Equal(seal.GetEncoded(), back.GetEncoded());
        }

        [Fact]
        public void SealWithDigestListReadsBackDigests()
        {
            // One digest entry typed SM3 with two value bytes; CertDigestListType selects the
            // digest branch of SES_CertList.
            var digests = new CertDigestList().Add(new CertDigestObj(new DerPrintableString("SM3"), new DerOctetString(new byte[] { 5, 6 })));
            SESeal seal = MakeSeal(SES_ESPropertyInfo.CertDigestListType, new SES_CertList(digests));

            SES_CertList back = SESeal.GetInstance(seal.GetEncoded()).SealInfo.Property.CertList;

            // The list holds either certificates or digests: with the digest type, Certs reads
            // back null, the mirror of the first test.
            Assert.Null(back.Certs);
            Assert.Equal("SM3", back.CertDigestList.Get(0).Type.GetString());
            Assert.Equal(new byte[] { 5, 6 }, back.CertDigestList.Get(0).Value.GetOctets());
        }

        [Fact]
        public void CertListOfUnknownTypeThrows()
        {
            // Type 3 is neither the certificate-list type nor the digest-list type, so GetInstance
            // must throw ArgumentException even though the sequence is empty.
            Assert.Throws<ArgumentException>(() => SES_CertList.GetInstance(new DerInteger(3), new DerSequence()));
        }

        [Fact]
        public void ExtensionDatasEncodeAndReadBack()
        {
            // Two extensions with opposite critical flags, so reading index 0 and index 1 checks
            // both order and the boolean.
            var datas = new ExtensionDatas(new[]
            {
                new ExtData(new DerObjectIdentifier("1.2.3"), DerBoolean.True, new DerOctetString(new byte[] { 1 })),
                new ExtData(new DerObjectIdentifier("1.2.4"), DerBoolean.False, new DerOctetString(new byte[] { 2 }))
            });

            ExtensionDatas back = ExtensionDatas.GetInstance(datas.GetEncoded());

            Assert.Equal("1.2.4", back.Get(1).ExtnID.Id);
            Assert.True(back.Get(0).Critical.IsTrue);
            Assert.Equal(new byte[] { 2 }, back.Get(1).ExtnValue.GetOctets());
        }

        [Fact]
        public void PrivateKeySignContainerSignsAVerifiableSignature()
        {
            // A fresh key pair on every run, so the signature can verify only against this
            // certificate's key.
            var pair = TestKeys.NewSM2KeyPair();
            var cert = TestKeys.Certificate(pair);
            SESeal seal = MakeSeal(SES_ESPropertyInfo.CERLISTTYPTE, new SES_CertList(new CertInfoList()));
            byte[] data = Encoding.UTF8.GetBytes("content to sign");

            // The assertions below show that Sign stores the SM3 hash of data, the seal and the
            // certificate in the result, and signs with the private key; this test does not check
            // the path argument.
            byte[] signed = new PrivateKeySignContainer(pair.Private, cert, seal).Sign(data, "/Doc_0/Signs/Sign_0/Signature.xml");

            SES_Signature signature = SES_Signature.GetInstance(signed);
            Assert.Equal(DigestUtilities.CalculateDigest("SM3", data), signature.ToSign.DataHash.GetOctets());
            Assert.Equal("SEAL-1", signature.ToSign.Seal.SealInfo.ESID.GetString());
            Assert.Equal(cert.GetEncoded(), signature.Cert.GetOctets());
            // Verification re-encodes ToSign to get the signed bytes, so it passes only if the
            // signature covers exactly the DER of that structure.
            var verifier = SignerUtilities.GetSigner("SM3withSM2");
            verifier.Init(false, cert.GetPublicKey());
            byte[] tbs = signature.ToSign.GetEncoded();
            verifier.BlockUpdate(tbs, 0, tbs.Length);
            Assert.True(verifier.VerifySignature(signature.Signature.GetOctets()));

            // TimeStamp can be set after signing and must survive another encode and parse.
            signature.TimeStamp = new DerBitString(new byte[] { 7, 8 });
            Assert.Equal(new byte[] { 7, 8 }, SES_Signature.GetInstance(signature.GetEncoded()).TimeStamp.GetOctets());
        }

        [Fact]
        public void VersionParserTellsV4AndRejectsThreeElements()
        {
            var pair = TestKeys.NewSM2KeyPair();
            SESeal seal = MakeSeal(SES_ESPropertyInfo.CERLISTTYPTE, new SES_CertList(new CertInfoList()));
            // The data and path are arbitrary; only the structure of the result matters for
            // version detection.
            byte[] signed = new PrivateKeySignContainer(pair.Private, TestKeys.Certificate(pair), seal).Sign(new byte[] { 1 }, "p");

            // Seal bytes and signature bytes go through separate parser entry points, and both
            // must report V4.
            Assert.Equal(SESVersion.V4, VersionParser.ParseSES_SealVersion(seal.GetEncoded()).Version);
            Assert.Equal(SESVersion.V4, VersionParser.ParseSES_SignatureVersion(signed).Version);
            // A sequence of three integers matches neither layout, and both parsers must throw
            // ArgumentException on it.
            var three = new DerSequence(new DerInteger(1), new DerInteger(2), new DerInteger(3));
            Assert.Throws<ArgumentException>(() => VersionParser.ParseSES_SealVersion(three));
            Assert.Throws<ArgumentException>(() => VersionParser.ParseSES_SignatureVersion(three));
        }
    }
}
