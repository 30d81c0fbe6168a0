/*
 * SM2 over a ready digest: the signer takes e as given, so it agrees with BouncyCastle's SM2Signer
 * when handed e = SM3(Z || M).
 */
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using System.Text;
using Xunit;

namespace Security.Tests
{
    public class SM2SignerNotWithDigestTests
    {
        /// <summary>
        /// Whatever is fed through BlockUpdate is taken as e itself and is not hashed again.
        /// </summary>
        private static bool Verify(ECPublicKeyParameters key, byte[] digest, byte[] signature)
        {
            var verifier = new SM2SignerNotWithDigest();
            verifier.Init(false, key);
            verifier.BlockUpdate(digest, 0, digest.Length);
            return verifier.VerifySignature(signature);
        }

        /// <summary>
        /// Z = SM3(ENTL || ID || a || b || xG || yG || xA || yA), GM/T 0003.2 5.5.
        /// </summary>
        private static byte[] Z(ECPublicKeyParameters key, byte[] id)
        {
            var digest = new SM3Digest();
            // ENTL is the ID length in bits as two big-endian bytes: a 16-byte ID gives 128,
            // written as 0x00 and 0x80.
            digest.Update((byte)(id.Length * 8 >> 8));
            digest.Update((byte)(id.Length * 8));
            digest.BlockUpdate(id, 0, id.Length);
            var p = key.Parameters;
            foreach (var element in new[] { p.Curve.A, p.Curve.B, p.G.AffineXCoord, p.G.AffineYCoord, key.Q.AffineXCoord, key.Q.AffineYCoord })
            {
                // Each curve parameter and coordinate is encoded big-endian at the field's length,
                // as Z needs.
                byte[] bytes = element.GetEncoded();
                digest.BlockUpdate(bytes, 0, bytes.Length);
            }
            // SM3 output is 32 bytes.
            byte[] z = new byte[32];
            digest.DoFinal(z, 0);
            return z;
        }

        [Fact]
        public void SignsAndVerifiesADigest()
        {
            var pair = TestKeys.NewSM2KeyPair();
            byte[] digest = DigestUtilities.CalculateDigest("SM3", Encoding.UTF8.GetBytes("data"));
            var signer = new SM2SignerNotWithDigest();
            signer.Init(true, pair.Private);
            signer.BlockUpdate(digest, 0, digest.Length);

            byte[] signature = signer.GenerateSignature();

            Assert.True(Verify((ECPublicKeyParameters)pair.Public, digest, signature));
            var atOffset = new SM2SignerNotWithDigest();
            atOffset.Init(false, pair.Public);
            // The leading 0xFF is skipped by the offset of 1, so only the digest reaches the
            // verifier.
            atOffset.BlockUpdate(Arrays.Concatenate(new byte[] { 0xFF }, digest), 1, digest.Length);
            Assert.True(atOffset.VerifySignature(signature));
            // Changing one bit of e makes the same signature fail.
            digest[0] ^= 1;
            Assert.False(Verify((ECPublicKeyParameters)pair.Public, digest, signature));
        }

        [Fact]
        public void VerifiesSM2SignerSignatureOverZAndMessage()
        {
            var pair = TestKeys.NewSM2KeyPair();
            var key = (ECPublicKeyParameters)pair.Public;
            byte[] message = Encoding.UTF8.GetBytes("message");
            // SM2Signer, when given no ID, uses the default user ID "1234567812345678" and hashes
            // Z in front of the message itself.
            var sm2 = new SM2Signer();
            sm2.Init(true, pair.Private);
            sm2.BlockUpdate(message, 0, message.Length);
            byte[] signature = sm2.GenerateSignature();

            // Rebuilds the e that SM2Signer signed, from Z with that default ID and then the
            // message.
            byte[] e = DigestUtilities.CalculateDigest("SM3", Arrays.Concatenate(Z(key, Encoding.ASCII.GetBytes("1234567812345678")), message));

            Assert.True(Verify(key, e, signature));
            // SM3 of the message alone, without Z, is a different e, so the check fails.
            Assert.False(Verify(key, DigestUtilities.CalculateDigest("SM3", message), signature));
        }
    }
}
