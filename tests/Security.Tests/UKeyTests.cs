/*
 * The UKey driver (Sign/UKey/HTUKeyUtil) on the SKF stand-in: files, signing and verifying, PINs,
 * certificates, external keys, key import, digests, random numbers and device handles.
 */
using BouncyCastle.PRINERA.Sign.UKey;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Drives HTUKeyUtil against a temporary SKF state folder holding two devices, UKEY-1 and
    /// UKEY-2, each with one container key and certificate from SkfState.AddDevice. xUnit builds a
    /// new instance for each test, so every test gets its own folder. Dispose closes the
    /// HTUKeyUtil's handles before deleting that folder. Results from the key are checked with
    /// BouncyCastle's SM2 signer and engine. The Field helpers lay numbers out in the right-aligned
    /// 64-byte form used by the key's blob structures. The SKF collection runs these tests one at a
    /// time because the folder path lives in one process-wide environment variable.
    /// </summary>
    [Collection("SKF")]
    public class UKeyTests : IDisposable
    {
        /// <summary>
        /// Initialised first, so the folder variable is already set when the HTUKeyUtil on the next
        /// line is built.
        /// </summary>
        private readonly SkfState state = new SkfState();
        private readonly HTUKeyUtil key = new HTUKeyUtil();
        private readonly AsymmetricCipherKeyPair pair;
        private readonly X509Certificate certificate;
        private readonly byte[] data = Encoding.UTF8.GetBytes("data to sign");

        public UKeyTests()
        {
            // Only UKEY-1's pair and certificate are kept; UKEY-2 exists so the tests can check
            // that a device name selects the right device.
            pair = state.AddDevice("UKEY-1", out certificate);
            state.AddDevice("UKEY-2", out _);
        }

        public void Dispose()
        {
            // Handles are closed before the state folder is deleted.
            key.CloseHandler();
            state.Dispose();
        }

        /// <summary>
        /// Uses SM2Signer's default user ID, so signatures from the key pass only if they were made
        /// with the same ID.
        /// </summary>
        public static bool Verify(AsymmetricKeyParameter publicKey, byte[] data, byte[] signature)
        {
            var verifier = new SM2Signer();
            verifier.Init(false, publicKey);
            verifier.BlockUpdate(data, 0, data.Length);
            return verifier.VerifySignature(signature);
        }

        /// <summary>
        /// A number right-aligned in a 64-byte field, as the key's structures hold it.
        /// </summary>
        private static byte[] Field(Org.BouncyCastle.Math.BigInteger value)
        {
            // A 256-bit value fills bytes 32 to 63, and bytes 0 to 31 stay zero.
            byte[] field = new byte[64];
            BigIntegers.AsUnsignedByteArray(32, value).CopyTo(field, 32);
            return field;
        }

        private static byte[] Field(byte[] value)
        {
            byte[] field = new byte[64];
            // Shorter input is left-padded with zeros, so 32 bytes land at offset 32; input longer
            // than 64 bytes gives a negative offset and throws.
            value.CopyTo(field, 64 - value.Length);
            return field;
        }

        [Fact]
        public void FilesOnTheFirstDeviceRoundTrip()
        {
            // ExportFile fills retry with the PIN tries left, so a correct PIN leaves the full
            // count of three.
            uint retry = 0;
            Assert.True(key.WriteFile("note", data));
            Assert.Contains("note", key.EnumFiles());
            Assert.Equal(data, key.ExportFile(SkfState.Pin, "note", ref retry));
            Assert.Equal(3u, retry);
            Assert.True(key.DeleteFile("note"));
            Assert.DoesNotContain("note", key.EnumFiles());
            // The overloads without a device name act on the first device, so UKEY-2 never saw the
            // file.
            Assert.DoesNotContain("note", key.EnumFiles("UKEY-2"));
            Assert.Equal("UKEY-1", File.ReadAllText(Path.Combine(state.Root, "UKEY-1", "label")));
            Assert.Equal("UKEY-2", File.ReadAllText(Path.Combine(state.Root, "UKEY-2", "label")));
        }

        [Fact]
        public void ChunkedFileOnANamedDeviceReadsBackWhole()
        {
            // 70000 bytes are stored as three files, seal, seal_1 and seal_2, as the listing below
            // expects.
            byte[] big = new SecureRandom().GenerateSeed(70000);
            uint retry = 0;

            Assert.True(key.WriteFile2("UKEY-2", "seal", big, big.Length));

            // Empty names are dropped from the listing before it is compared.
            Assert.Equal(new[] { "seal", "seal_1", "seal_2" }, key.EnumFiles("UKEY-2").Where(f => f.Length > 0));
            // Reading by the base name alone must give back all 70000 bytes in order.
            Assert.Equal(big, key.ExportFile("UKEY-2", SkfState.Pin, "seal", ref retry));
            Assert.True(key.DeleteFile("UKEY-2", "seal"));
            // Deleting by the base name must remove every piece.
            Assert.DoesNotContain(key.EnumFiles("UKEY-2"), f => f.StartsWith("seal"));
        }

        [Fact]
        public void SignaturesVerifyWithTheContainerKey()
        {
            uint retry = 0;
            // Two signatures from the same container key: one requested by device name, one
            // through the first-device overload.
            byte[] signature = key.ECCSignature("UKEY-1", SkfState.Pin, data);
            byte[] onFirst = key.ECCSignature(SkfState.Pin, data, ref retry);
            ECPublicKeyParameters exported = key.ExportPublicKey("UKEY-1", SkfState.Pin);

            // The exported public point must equal the one AddDevice wrote.
            Assert.Equal(((ECPublicKeyParameters)pair.Public).Q, exported.Q);
            Assert.True(Verify(exported, data, signature));
            Assert.True(Verify(pair.Public, data, onFirst));
            Assert.True(key.ECCSignatureVerify("UKEY-1", SkfState.Pin, data, signature));
            // Changed data must make ECCSignatureVerify return false rather than throw.
            Assert.False(key.ECCSignatureVerify("UKEY-1", SkfState.Pin, Encoding.UTF8.GetBytes("other"), signature));
            Assert.Equal(DigestUtilities.CalculateDigest("SM3", data), key.SM3Hash(SkfState.Pin, data));
        }

        [Fact]
        public void WrongPinCountsDownAndUnblockSetsANewOne()
        {
            // Each wrong PIN costs one of three tries, and the message ends with the tries left: 2
            // after the first call, then 1 after the second, counted across two different
            // operations.
            var first = Assert.Throws<HTException>(() => key.ECCSignature("UKEY-1", "000000", data));
            var second = Assert.Throws<HTException>(() => key.ExportCertificate("UKEY-1", "000000"));
            Assert.EndsWith("2", first.Message);
            Assert.EndsWith("1", second.Message);

            // The admin PIN unblocks the application and sets the user PIN to 654321, after which
            // the old PIN is refused.
            Assert.True(key.UnblockPIN("UKEY-1", SkfState.AdminPin, "654321"));

            Assert.True(Verify(pair.Public, data, key.ECCSignature("UKEY-1", "654321", data)));
            Assert.Throws<HTException>(() => key.ECCSignature("UKEY-1", SkfState.Pin, data));
            // A wrong admin PIN also throws.
            Assert.Throws<HTException>(() => key.UnblockPIN("UKEY-1", "wrong1", "111111"));
        }

        [Fact]
        public void ExportsTheContainerCertificate()
        {
            // The overload without arguments must reach the same certificate through the first
            // device.
            Assert.Equal(certificate, key.ExportCertificate("UKEY-1", SkfState.Pin));
            Assert.Equal(certificate, key.ExportCertificate());
        }

        [Fact]
        public void ExternalKeyEncryptsDecryptsAndVerifies()
        {
            var external = TestKeys.NewSM2KeyPair();
            var publicKey = (ECPublicKeyParameters)external.Public;
            var privateKey = (ECPrivateKeyParameters)external.Private;
            // Longer than 32 bytes, so the SM2 key stream needs more than one SM3 output.
            byte[] plain = Encoding.UTF8.GetBytes("a secret longer than one SM3 block of thirty-two bytes");

            ECCCIPHERBLOB cipher = key.ExtECCEncrypt("UKEY-1", SkfState.Pin, publicKey, plain);
            // BitLen 256 with D right-aligned in 64 bytes by Field.
            var privateBlob = new PECCPRIVATEKEYBLOB() { BitLen = 256, PrivateKey = Field(privateKey.D) };

            Assert.Equal(plain, key.ExtECCDecrypt("UKEY-1", SkfState.Pin, privateBlob, cipher));
            var otherBlob = new PECCPRIVATEKEYBLOB() { BitLen = 256, PrivateKey = Field(((ECPrivateKeyParameters)pair.Private).D) };
            // Decrypting with the container's own key instead of the encrypting pair must throw.
            Assert.Throws<HTException>(() => key.ExtECCDecrypt("UKEY-1", SkfState.Pin, otherBlob, cipher));
            var engine = new SM2Engine();
            engine.Init(false, privateKey);
            // Rebuilds C1C2C3 for BouncyCastle: 0x04 plus the low 32 bytes of each 64-byte
            // coordinate form the uncompressed point C1, the first CipherLen bytes of Cipher are
            // C2, and HASH is C3, the order SM2Engine reads by default.
            byte[] c1c2c3 = Arrays.ConcatenateAll(new byte[] { 4 }, cipher.XCoordinate.Skip(32).ToArray(), cipher.YCoordinate.Skip(32).ToArray(),
                cipher.Cipher.Take((int)cipher.CipherLen).ToArray(), cipher.HASH);
            Assert.Equal(plain, engine.ProcessBlock(c1c2c3, 0, c1c2c3.Length));

            var signer = new SM2Signer();
            signer.Init(true, privateKey);
            signer.BlockUpdate(data, 0, data.Length);
            byte[] signature = signer.GenerateSignature();
            // A signature made outside the key with SM2Signer must verify on the key; for other
            // data, ExtECCVerify throws instead of returning false.
            Assert.True(key.ExtECCVerify("UKEY-1", SkfState.Pin, publicKey, data, signature));
            Assert.Throws<HTException>(() => key.ExtECCVerify("UKEY-1", SkfState.Pin, publicKey, plain, signature));
        }

        [Fact]
        public void ImportsAnEnvelopedKeyPair()
        {
            var imported = TestKeys.NewSM2KeyPair();
            var importedPublic = (ECPublicKeyParameters)imported.Public;
            // A random 16-byte SM4 key encrypts the imported private key and is itself encrypted
            // with the container's public key.
            byte[] sm4Key = new SecureRandom().GenerateSeed(16);
            IBufferedCipher sm4 = CipherUtilities.GetCipher("SM4/ECB/NoPadding");
            sm4.Init(true, ParameterUtilities.CreateKeyParameter("SM4", sm4Key));
            var engine = new SM2Engine();
            engine.Init(true, new ParametersWithRandom(pair.Public, new SecureRandom()));
            // The SM2 output here is C1 (65 bytes: 0x04, X, Y), then C2 (16 bytes), then C3 (the
            // 32-byte SM3 hash); 1+32+32 puts C2 at offset 65, and 65+16 puts C3 at offset 81.
            byte[] wrapped = engine.ProcessBlock(sm4Key, 0, sm4Key.Length);
            // A 10240-byte buffer with only the first 16 bytes used; CipherLen says how many bytes
            // count.
            byte[] c2 = new byte[10240];
            Array.Copy(wrapped, 65, c2, 0, 16);
            // The encrypted private key is D right-aligned in 64 bytes, so SM4 in ECB mode without
            // padding sees exactly four 16-byte blocks.
            var blob = new ENVELOPEDKEYBLOB()
            {
                Version = 1,
                ulSymmAlgID = 0x00000401,
                ulBits = 256,
                cbEncryptedPriKey = sm4.DoFinal(Field(((ECPrivateKeyParameters)imported.Private).D)),
                PubKey = new ECCPUBLICKEYBLOB()
                {
                    BitLen = 256,
                    XCoordinate = Field(importedPublic.Q.AffineXCoord.ToBigInteger()),
                    YCoordinate = Field(importedPublic.Q.AffineYCoord.ToBigInteger())
                },
                ECCCipherBlob = new ECCCIPHERBLOB()
                {
                    XCoordinate = Field(wrapped.Skip(1).Take(32).ToArray()),
                    YCoordinate = Field(wrapped.Skip(33).Take(32).ToArray()),
                    HASH = wrapped.Skip(81).ToArray(),
                    CipherLen = 16,
                    Cipher = c2
                }
            };

            // A result of zero means the import succeeded.
            Assert.Equal(0u, key.ImportECCKeyPair("UKEY-1", SkfState.Pin, blob));
            // Copying Y over X changes the public point, so it no longer belongs to the private
            // key, and the import must throw.
            blob.PubKey.XCoordinate = blob.PubKey.YCoordinate;
            Assert.Throws<HTException>(() => key.ImportECCKeyPair("UKEY-1", SkfState.Pin, blob));
        }

        [Fact]
        public void RandomNumbersAndDeviceHandles()
        {
            // Two 16-byte draws from the same device are expected to differ.
            byte[] one = key.SKF_GenRandom("UKEY-1", 16);
            byte[] two = key.SKF_GenRandom("UKEY-1", 16);

            Assert.Equal(16, one.Length);
            Assert.NotEqual(one, two);
            // One handle per device: two devices give two non-zero handles that differ from each
            // other.
            var handles = key.GetDevPtrs();
            Assert.Equal(2, handles.Count);
            Assert.DoesNotContain(IntPtr.Zero, handles);
            Assert.NotEqual(handles[0], handles[1]);
        }
    }
}
