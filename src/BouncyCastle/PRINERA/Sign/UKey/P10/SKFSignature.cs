/*
 * Acts as the signature factory handed to Pkcs10CertificationRequest: it reports SM3withSM2 as the
 * algorithm and gives each signing pass a new calculator that carries the device and PIN through
 * to the token signing call.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using System;

namespace BouncyCastle.PRINERA.Sign.UKey.P10
{
    public class SKFSignature : ISignatureFactory
    {
        private string pin;
        private String device;
        public SKFSignature(String device, String pin) {
            this.pin = pin;
            this.device = device;
        }

        public object AlgorithmDetails {
            get {
                DerObjectIdentifier sig = GMObjectIdentifiers.sm2sign_with_sm3;
                return new AlgorithmIdentifier(sig);
            }
        }

        public IStreamCalculator CreateCalculator() {
            return new SKFSignatureCalculator(device, pin);
        }
    }
}
