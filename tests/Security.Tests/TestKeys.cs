/*
 * Test helper: SM2 key pairs and certificates made by BouncyCastle.
 */
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;

namespace Security.Tests
{
    /// <summary>
    /// Generates throwaway SM2 key pairs on the sm2p256v1 curve and wraps each public key in a
    /// self-signed X.509 certificate. The seal and UKey tests use these as both the signing key and
    /// the embedded certificate.
    /// </summary>
    public static class TestKeys
    {
        public static AsymmetricCipherKeyPair NewSM2KeyPair()
        {
            var generator = new ECKeyPairGenerator();
            // SecureRandom makes every pair distinct, so no two tests share a key.
            generator.Init(new ECKeyGenerationParameters(GMObjectIdentifiers.sm2p256v1, new SecureRandom()));
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// A self-signed certificate for the pair, signed with ECDSA: the package's
        /// Asn1SignatureFactory does not know SM3withSM2.
        /// </summary>
        public static X509Certificate Certificate(AsymmetricCipherKeyPair pair)
        {
            var generator = new X509V3CertificateGenerator();
            // The serial number and names are fixed, so certificates differ only by their keys and
            // validity times.
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(new X509Name("CN=Test,C=CN"));
            generator.SetSubjectDN(new X509Name("CN=Test,C=CN"));
            // Validity runs from one day before now to one day after, so the certificate is
            // current whenever a test runs.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(pair.Public);
            return generator.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", pair.Private));
        }
    }
}
