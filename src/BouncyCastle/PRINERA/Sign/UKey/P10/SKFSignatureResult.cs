/*
 * Turns the bytes captured by the sink into a signature by passing them, with the device and PIN,
 * to HTUKeyBuisiness.ECCSignature; each Collect call makes that call again.
 */
using Org.BouncyCastle.Crypto;

namespace BouncyCastle.PRINERA.Sign.UKey.P10
{
    public class SKFSignatureResult : IBlockResult
    {
        private string pin;
        private string device;
        private SKFSignerSink signerSink;
        public SKFSignatureResult(SKFSignerSink signerSink,string device, string pin) {
            this.pin = pin;
            this.device = device;
            this.signerSink = signerSink;
        }

        public byte[] Collect() {
            return HTUKeyBuisiness.ECCSignature(device, pin, signerSink.buffer);
        }

        /// <summary>
        /// Array.CopyTo throws if sig lacks room from sigOff for the whole signature.
        /// </summary>
        public int Collect(byte[] sig, int sigOff) {
            byte[] signed = Collect();
            signed.CopyTo(sig, sigOff);
            return signed.Length;
        }
    }
}
