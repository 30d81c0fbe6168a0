/*
 * Test helper: a fresh state folder for the SKF stand-in (stubs/skf), with devices that each hold
 * one application ("APP-1", user PIN "123456", admin PIN "admin1", three tries) and one container
 * ("CON-1") with an SM2 signing key and its certificate. The stand-in reads the folder from the
 * native environment variable SKF_STUB_DIR, which .NET's SetEnvironmentVariable does not reach.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace Security.Tests
{
    [CollectionDefinition("SKF", DisableParallelization = true)]
    public class SkfCollection
    {
    }

    public sealed class SkfState : IDisposable
    {
        public const string Pin = "123456";
        public const string AdminPin = "admin1";

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "skf-" + Guid.NewGuid().ToString("N"));

        public SkfState()
        {
            Directory.CreateDirectory(Root);
            setenv("SKF_STUB_DIR", Root, 1);
        }

        public string Application(string device)
        {
            return Path.Combine(Root, device, "APP-1");
        }

        /// <summary>
        /// Adds a device and returns its signing key pair; the certificate is written beside it.
        /// </summary>
        public AsymmetricCipherKeyPair AddDevice(string device, out X509Certificate certificate)
        {
            string app = Application(device);
            string container = Path.Combine(app, "containers", "CON-1");
            Directory.CreateDirectory(container);
            File.WriteAllText(Path.Combine(Root, device, "label"), device);
            File.WriteAllText(Path.Combine(Root, device, "serial"), "SN-" + device);
            File.WriteAllText(Path.Combine(app, "userpin"), Pin);
            File.WriteAllText(Path.Combine(app, "adminpin"), AdminPin);
            foreach (string name in new[] { "userretries", "adminretries", "maxretries" })
            {
                File.WriteAllText(Path.Combine(app, name), "3");
            }
            var pair = TestKeys.NewSM2KeyPair();
            certificate = TestKeys.Certificate(pair);
            File.WriteAllBytes(Path.Combine(container, "sign.key"), BigIntegers.AsUnsignedByteArray(32, ((ECPrivateKeyParameters)pair.Private).D));
            File.WriteAllBytes(Path.Combine(container, "sign.cer"), certificate.GetEncoded());
            return pair;
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
