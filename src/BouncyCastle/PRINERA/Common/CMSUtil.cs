/*
 * Creates throwaway RSA key pairs and self-signed X.509 v3 certificates, and opens base64 CMS
 * enveloped data with a private key. The RSA generator is created lazily on first use and kept per
 * instance. Certificate serial numbers come from a static counter shared by all instances. A
 * typical path reads KeyPair, passes the pair to MakeCertificate, and uses the private key with
 * OpenEnvelope.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Utilities.Collections;

namespace BouncyCastle.PRINERA.Common
{
    public class CMSUtil
    {
        private IAsymmetricCipherKeyPairGenerator kpg;

        private IAsymmetricCipherKeyPairGenerator Kpg
        {
            get
            {
                // The generator is initialised once here and reused for every later KeyPair read.
                if (kpg == null)
                {
                    kpg = GeneratorUtilities.GetKeyPairGenerator("RSA");                                                           // 指定生成密钥对的密码算法为RSA
                    // Public exponent 0x11 (17), a 1024-bit modulus and prime certainty 25.
                    kpg.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x11), new SecureRandom(), 1024, 25));       // 指定密钥的长度为1024bit
                }
                return kpg;
            }
        }

        /// <summary>
        /// The field is static, so numbering continues across instances within the process: the
        /// first certificate gets 1, the next gets 2.
        /// </summary>
        private static BigInteger serialNumber = BigInteger.One;        // 证书序列号

        // 生成证书的序列号
        private BigInteger AllocateSerialNumber()
        {
            BigInteger res = serialNumber;
            serialNumber = serialNumber.Add(BigInteger.One);

            return res;
        }

        // 生成产生密钥对
        public AsymmetricCipherKeyPair KeyPair
        {
            // Each read generates a new key pair, so reading the property twice gives two
            // different pairs.
            get
            {
                return Kpg.GenerateKeyPair();
            }
        }

        // 生成X509证书
        public X509Certificate MakeCertificate(AsymmetricCipherKeyPair keyPair)
        {
            // 取得密钥对的公钥和私钥
            AsymmetricKeyParameter pub = keyPair.Public;
            AsymmetricKeyParameter priv = keyPair.Private;

            // 通过证书生成器生成符合X509V3协议规范的证书
            X509V3CertificateGenerator v3CertGen = new X509V3CertificateGenerator();
            v3CertGen.Reset();
            v3CertGen.SetSerialNumber(AllocateSerialNumber());
            v3CertGen.SetIssuerDN(new X509Name("O=calnevel, C=CN"));        // 这里设定证书的颁发者(可以将一些文件中的颁发者读出后再使用)
            // The certificate is valid from now (UTC) for one day.
            v3CertGen.SetNotBefore(DateTime.UtcNow);
            v3CertGen.SetNotAfter(DateTime.UtcNow.AddDays(1.0));
            v3CertGen.SetSubjectDN(new X509Name("C=CN,O=calnevel"));        // 指定证书拥有者(可以将一些文件中的拥有者读出后再使用)
            // Issuer and subject name the same organisation, and the certificate is signed with
            // the matching private key, so it is self-signed.
            v3CertGen.SetPublicKey(pub);

            // 指定签名算法，用私钥签名生成包含公钥的证书
            return v3CertGen.Generate(new Asn1SignatureFactory(PkcsObjectIdentifiers.Sha1WithRsaEncryption.Id, priv));
        }

        // 获取明文信息
        public string OpenEnvelope(string envelopedData, AsymmetricKeyParameter priKey)
        {
            CmsEnvelopedData ed = new CmsEnvelopedData(Convert.FromBase64String(envelopedData));
            RecipientInformationStore recipients = ed.GetRecipientInfos();
            ICollection c = recipients.GetRecipients();
            IEnumerator e = c.GetEnumerator();
            // Only the first recipient is used, and any other recipients in the envelope are
            // ignored.
            e.MoveNext();

            // 获取接收者
            RecipientInformation recipient = e.Current as RecipientInformation;
            // Decrypts the content with priKey for this recipient.
            byte[] recData = recipient.GetContent(priKey);

            // Returns the plaintext bytes base64-encoded, not decoded as text.
            return Convert.ToBase64String(recData);
        }
    }
}
