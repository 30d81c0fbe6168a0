/*
 * Version-1 seals and signatures: encoding, reading back and telling the version.
 */
using BouncyCastle.PRINERA.GM.SES.Parse;
using BouncyCastle.PRINERA.GM.SES.V1;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using System;
using Xunit;
using SES_Header = BouncyCastle.PRINERA.GM.SES.V4.SES_Header;

namespace Security.Tests
{
    public class SealV1Tests
    {
        /// <summary>
        /// Builds a complete version-1 seal. Passing null leaves ExtDatas unset, which tests the
        /// seal without its optional extensions.
        /// </summary>
        private static SESeal MakeSeal(ExtensionDatas extDatas)
        {
            var property = new SES_ESPropertyInfo()
            {
                Type = SES_ESPropertyInfo.OrgType,
                Name = new DerUtf8String("公章"),
                CertList = new DerSequence(new DerOctetString(new byte[] { 1, 2 })),
                CreateDate = new DerUtcTime("260101000000Z"),
                ValidStart = new DerUtcTime("260101000000Z"),
                ValidEnd = new DerUtcTime("300101000000Z")
            };
            var picture = new SES_ESPictrueInfo()
            {
                Type = new DerIA5String("GIF"),
                Data = new DerOctetString(new byte[] { 4, 5 }),
                Width = new DerInteger(40),
                Height = new DerInteger(40)
            };
            // The header comes from the V4 namespace through the using alias; version 1 and "V1"
            // mark the seal as version 1.
            return new SESeal()
            {
                ESealInfo = new SES_SealInfo()
                {
                    Header = new SES_Header(new DerInteger(1), new DerIA5String("V1")),
                    ESID = new DerIA5String("SEAL-V1"),
                    Property = property,
                    Picture = picture,
                    ExtDatas = extDatas
                },
                SignInfo = new SES_SignInfo()
                {
                    Cert = new DerOctetString(new byte[] { 8 }),
                    SignatureAlgorithm = GMObjectIdentifiers.sm2sign_with_sm3,
                    SignData = new DerBitString(new byte[] { 6, 6 })
                }
            };
        }

        [Fact]
        public void SealEncodesAndReadsBackWithAndWithoutExtensions()
        {
            // Add returns the collection, so one extension can be built and passed in a single
            // expression.
            var ext = new ExtensionDatas().Add(new ExtData(new DerObjectIdentifier("1.2.5"), DerBoolean.True, new DerOctetString(new byte[] { 3 })));
            // GetInstance takes the DER bytes directly.
            SESeal back = SESeal.GetInstance(MakeSeal(ext).GetEncoded());

            Assert.Equal(1, back.ESealInfo.Header.Version.Value.IntValue);
            Assert.Equal("SEAL-V1", back.ESealInfo.ESID.GetString());
            Assert.Equal("公章", back.ESealInfo.Property.Name.GetString());
            // CertList elements come back as plain ASN.1 objects and are read as octet strings.
            Assert.Equal(new byte[] { 1, 2 }, Asn1OctetString.GetInstance(back.ESealInfo.Property.CertList[0]).GetOctets());
            Assert.Equal(new DerUtcTime("300101000000Z"), back.ESealInfo.Property.ValidEnd);
            Assert.Equal(new byte[] { 4, 5 }, back.ESealInfo.Picture.Data.GetOctets());
            Assert.Equal("1.2.5", back.ESealInfo.ExtDatas.Get(0).ExtnID.Id);
            Assert.Equal(new byte[] { 8 }, back.SignInfo.Cert.GetOctets());
            Assert.Equal(GMObjectIdentifiers.sm2sign_with_sm3, back.SignInfo.SignatureAlgorithm);
            Assert.Equal(new byte[] { 6, 6 }, back.SignInfo.SignData.GetOctets());

            byte[] plain = MakeSeal(null).GetEncoded();
            // With no extensions, ExtDatas reads back as null.
            Assert.Null(SESeal.GetInstance(plain).ESealInfo.ExtDatas);
            // Re-encoding the parsed seal gives the same bytes, so the missing extensions are left
            // out rather than written as an empty element.
            Assert.Equal(plain, SESeal.GetInstance(plain).GetEncoded());
            // VersionParser tells the version from the encoded bytes alone.
            Assert.Equal(SESVersion.V1, VersionParser.ParseSES_SealVersion(plain).Version);
        }

        [Fact]
        public void SignatureReadsBackItsCertificate()
        {
            var pair = TestKeys.NewSM2KeyPair();
            // A real SM2 certificate is used here, and its bytes must come back unchanged.
            byte[] cert = TestKeys.Certificate(pair).GetEncoded();
            var signature = new SES_Signature()
            {
                ToSign = new TBS_Sign()
                {
                    Version = new DerInteger(1),
                    ESeal = MakeSeal(null),
                    TimeInfo = new DerBitString(new byte[] { 1 }),
                    DataHash = new DerBitString(new byte[32]),
                    PropertyInfo = new DerIA5String("p"),
                    Cert = new DerOctetString(cert),
                    SignatureAlgorithm = GMObjectIdentifiers.sm2sign_with_sm3
                },
                Signature = new DerBitString(new byte[] { 9 })
            };

            SES_Signature back = SES_Signature.GetInstance(signature.GetEncoded());

            Assert.Equal(cert, back.ToSign.Cert.GetOctets());
            Assert.Equal("SEAL-V1", back.ToSign.ESeal.ESealInfo.ESID.GetString());
            Assert.Equal(new byte[] { 9 }, back.Signature.GetOctets());
            // The version is read from the signature's bytes, not from the seal inside it.
            Assert.Equal(SESVersion.V1, VersionParser.ParseSES_SignatureVersion(signature.GetEncoded()).Version);
        }

        [Fact]
        public void MalformedPartsThrow()
        {
            // A picture sequence with three elements, one fewer than the four that a picture
            // holds.
            var three = new DerSequence(new DerIA5String("GIF"), new DerOctetString(new byte[1]), new DerInteger(1));
            Assert.Throws<ArgumentException>(() => SES_ESPictrueInfo.GetInstance(three));
            // A seal sequence that holds only that one element also throws ArgumentException.
            Assert.Throws<ArgumentException>(() => SESeal.GetInstance(new DerSequence(three)));
        }
    }
}
