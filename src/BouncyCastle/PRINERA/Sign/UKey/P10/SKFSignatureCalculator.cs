/*
 * Pairs a fresh SKFSignerSink with the device and PIN: BouncyCastle writes the data to be signed
 * into Stream, then GetResult wraps that same sink, so GetResult must come after the writing.
 */
using Org.BouncyCastle.Crypto;
using System;
using System.IO;

namespace BouncyCastle.PRINERA.Sign.UKey.P10
{
    public class SKFSignatureCalculator : IStreamCalculator
    {
        private String pin;
        private String device;
        private SKFSignerSink signerSink = new SKFSignerSink();
        public SKFSignatureCalculator(String device,String pin) {
            this.pin = pin;
            this.device = device;
        }

        public Stream Stream {
            get {
                return signerSink;
            }
        }

        public object GetResult() {
            return new SKFSignatureResult(signerSink, device, pin);
        }
    }
}
