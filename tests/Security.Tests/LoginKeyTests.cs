/*
 * The LoginKey driver (Sign/LoginKey/HTUKeyUtil) on the SKF stand-in, and the PKCS#10 requests of
 * both P10 folders, signed on the key.
 */
using BouncyCastle.PRINERA.Sign.LoginKey;
using BouncyCastle.PRINERA.Sign.LoginKey.P10;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel, so every class tagged "SKF" runs one
    /// after another.
    /// </summary>
    [Collection("SKF")]
    public class LoginKeyTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so each test
        /// starts with its own state holding only KEY-01.
        /// </summary>
        private readonly SkfState state = new SkfState();
        private readonly HTUKeyUtil key = new HTUKeyUtil();
        private readonly AsymmetricCipherKeyPair pair;
        private readonly X509Certificate certificate;
        private readonly byte[] data = Encoding.UTF8.GetBytes("login data");

        public LoginKeyTests()
        {
            // AddDevice returns the device's key pair and hands out its certificate, which the
            // tests compare with what the driver reports.
            pair = state.AddDevice("KEY-01", out certificate);
        }

        public void Dispose()
        {
            key.CloseHandler();
            state.Dispose();
        }

        [Fact]
        public void FilesRoundTrip()
        {
            uint retry = 0;
            Assert.True(key.WriteFile("login", data));
            // EnumFiles is used both without and with a device name, and both forms must list the
            // same files.
            Assert.Contains("login", key.EnumFiles());
            // The retry count goes in by reference; this test reads only the returned bytes.
            Assert.Equal(data, key.ExportFile(SkfState.Pin, "login", ref retry));
            Assert.True(key.DeleteFile("login"));
            Assert.DoesNotContain("login", key.EnumFiles("KEY-01"));
            // The device's folder under Root holds a "label" file whose text is the device name.
            Assert.Equal("KEY-01", File.ReadAllText(Path.Combine(state.Root, "KEY-01", "label")));
        }

        [Fact]
        public void SignsAndVerifiesOnTheKey()
        {
            byte[] signature = key.ECCSignature("KEY-01", SkfState.Pin, data);

            // The signature is checked off the key with the public key from AddDevice and also by
            // the key itself below, so both sides must agree on its encoding.
            Assert.True(UKeyTests.Verify(pair.Public, data, signature));
            Assert.True(key.ECCSignatureVerify(SkfState.Pin, data, signature));
            Assert.False(key.ECCSignatureVerify(SkfState.Pin, Encoding.UTF8.GetBytes("other"), signature));
        }

        [Fact]
        public void ExportsCertificateAndRandomNumbers()
        {
            Assert.Equal(certificate, key.ExportCertificate("KEY-01", SkfState.Pin));
            // Asks for 3 random values of 24 bytes each.
            var randoms = key.SKF_GenRandom("KEY-01", 24, 3);
            Assert.Equal(3, randoms.Count);
            Assert.All(randoms, r => Assert.Equal(24, r.Length));
            Assert.NotEqual(randoms[0], randoms[1]);
        }

        [Fact]
        public void BothP10UtilsMakeARequestSignedByANewKey()
        {
            // Only the public key is kept, to show that generating the request replaces it.
            var old = (ECPublicKeyParameters)state.AddDevice("UKEY-1", out _).Public;
            string containers = Path.Combine(state.Application("UKEY-1"), "containers");
            // Puts an extra container next to the device's own one before the requests are made.
            Directory.CreateDirectory(Path.Combine(containers, "CON-2"));
            var generators = new Func<string>[]
            {
                () => BouncyCastle.PRINERA.Sign.UKey.P10.P10Util.GenP10("UKEY-1", SkfState.Pin, "Org", "Unit", "City", "State", "Name"),
                () => P10Util.GenP10("UKEY-1", SkfState.Pin, "Org", "Unit", "City", "State", "Name")
            };
            foreach (var generate in generators)
            {
                var request = new Pkcs10CertificationRequest(Convert.FromBase64String(generate()));

                X509Name subject = request.GetCertificationRequestInfo().Subject;
                // The subject gets C=CN although no country is passed to GenP10.
                Assert.Equal(new[] { "CN" }, subject.GetValueList(X509Name.C));
                Assert.Equal(new[] { "Org" }, subject.GetValueList(X509Name.O));
                Assert.Equal(new[] { "State" }, subject.GetValueList(X509Name.ST));
                Assert.Equal(new[] { "Name" }, subject.GetValueList(X509Name.CN));
                // The public key is read back through the UKey driver for both generators. Each
                // request must carry the key that was just made, not the one from AddDevice.
                var made = new BouncyCastle.PRINERA.Sign.UKey.HTUKeyUtil().ExportPublicKey("UKEY-1", SkfState.Pin);
                Assert.Equal(made.Q, ((ECPublicKeyParameters)request.GetPublicKey()).Q);
                Assert.NotEqual(old.Q, made.Q);
                Assert.True(request.Verify());
            }
            // After both requests, exactly one container folder is left.
            Assert.Single(Directory.GetDirectories(containers));
        }
    }
}
