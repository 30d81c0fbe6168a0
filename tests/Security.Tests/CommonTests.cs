/*
 * The helpers in Common/: SM4, throwaway RSA certificates and CMS envelopes, HTTP download,
 * timestamps and the network check.
 */
using BouncyCastle.PRINERA.Common;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities.Encoders;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Security.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// GM/T 0002's example: key and plaintext alike, and the ciphertext of that one block.
        /// </summary>
        private static readonly byte[] Sample = Hex.Decode("0123456789ABCDEFFEDCBA9876543210");
        /// <summary>
        /// The first 16 bytes that SM4 gives for Sample under the key Sample.
        /// </summary>
        private static readonly byte[] SampleCipher = Hex.Decode("681EDF34D206965E86B3E94F536E4246");

        [Fact]
        public void SM4EncryptsTheStandardSampleAndBack()
        {
            // No mode is named here, so the SM4 class's default transformation is used.
            var sm4 = new SM4(Sample, new byte[16]);
            byte[] cipher = sm4.Encrypt(Sample);
            // Only the first 16 bytes are compared, so the test still passes when the default
            // transformation's output runs past the one block, as padding would make it do.
            Assert.Equal(SampleCipher, cipher.Take(16).ToArray());
            Assert.Equal(Sample, sm4.Decrypt(cipher));

            // In CBC the first block is XORed with the IV before it is enciphered, and a zero IV
            // leaves it unchanged. Without padding, the single block then comes out equal to the
            // standard's sample.
            var noPadding = new SM4(Sample, new byte[16], "SM4/CBC/NoPadding");
            Assert.Equal(SampleCipher, noPadding.Encrypt(Sample));
            Assert.Equal(Sample, noPadding.Decrypt(SampleCipher));
        }

        [Fact]
        public void CMSUtilMakesCertificatesAndOpensEnvelopes()
        {
            var util = new CMSUtil();
            var pair = util.KeyPair;
            // KeyPair is read twice and gives two different moduli, so each read makes a new pair.
            // The pair must be kept in a local so that the certificate and the decryption use the
            // same key.
            Assert.NotEqual(((RsaKeyParameters)pair.Public).Modulus, ((RsaKeyParameters)util.KeyPair.Public).Modulus);

            var cert = util.MakeCertificate(pair);
            var next = util.MakeCertificate(pair);
            cert.Verify(pair.Public);
            // Two certificates made by one CMSUtil get serial numbers one apart, so
            // MakeCertificate counts up per call.
            Assert.Equal(cert.SerialNumber.Add(Org.BouncyCastle.Math.BigInteger.One), next.SerialNumber);

            byte[] content = Encoding.UTF8.GetBytes("enveloped content");
            var generator = new CmsEnvelopedDataGenerator();
            // The envelope is built by BouncyCastle itself, addressed to the certificate's public
            // key, so OpenEnvelope is checked against an independent producer.
            generator.AddKeyTransRecipient(cert);
            var envelope = generator.Generate(new CmsProcessableByteArray(content), CmsEnvelopedGenerator.Aes128Cbc);
            // OpenEnvelope takes the base64 of the DER envelope and returns the recovered content
            // as base64, not as raw bytes.
            Assert.Equal(Convert.ToBase64String(content), util.OpenEnvelope(Convert.ToBase64String(envelope.GetEncoded()), pair.Private));
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused port, which is read back and released for
        /// the test to use.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task DownloadReturnsTheBodyOrNull()
        {
            byte[] body = Encoding.UTF8.GetBytes("downloaded body");
            string url = $"http://127.0.0.1:{FreePort()}/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Answers exactly one request with the body on a pool thread, while Download below
                // blocks the test thread.
                Task serve = listener.GetContextAsync().ContinueWith(t =>
                {
                    t.Result.Response.OutputStream.Write(body, 0, body.Length);
                    t.Result.Response.Close();
                });

                Assert.Equal(body, HTTPInterface.Download(url + "file"));
                // Awaiting the handler makes any exception it threw fail the test.
                await serve;
            }
            // A fresh free port has nothing listening on it, so the connection fails and Download
            // must return null.
            Assert.Null(HTTPInterface.Download($"http://127.0.0.1:{FreePort()}/file"));
        }

        [Fact]
        public void TimestampsFollowTheClock()
        {
            // The string is milliseconds since the Unix epoch, returned as local time.
            Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(0).LocalDateTime, TimestampHelp.GetDateTimeByMilliseconds("0"));
            Assert.Equal(TimeSpan.FromMilliseconds(1500), TimestampHelp.GetDateTimeByMilliseconds("1500") - TimestampHelp.GetDateTimeByMilliseconds("0"));
            Assert.Throws<FormatException>(() => TimestampHelp.GetDateTimeByMilliseconds("soon"));

            long before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            long millis = TimestampHelp.GetMilliSecondTimeSpan();
            long seconds = TimestampHelp.GetSecondTimeSpan();
            long after = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Assert.InRange(millis, before, after);
            // GetSecondTimeSpan is read after the milliseconds and truncated to whole seconds. For
            // example, millis 5999 gives seconds 5, and 5000 is still within the lower bound of
            // 4999.
            Assert.InRange(seconds * 1000, millis - 1000, after);
        }

        [Fact]
        public void NetworkCheckAgreesWithTheInterfaces()
        {
            bool up = NetworkInterface.GetAllNetworkInterfaces()
                .Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            // IsNetWorkConnect is expected to be true exactly when at least one non-loopback
            // interface is Up.
            Assert.Equal(up, WinApiHelp.IsNetWorkConnect());
        }
    }
}
