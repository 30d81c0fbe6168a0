/*
 * Gives Bouncy Castle the SM3withSM2 algorithm identifier and, on each request, a new calculator
 * that signs on the key with the stored device name and PIN.
 */
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;

namespace BouncyCastle.PRINERA.Sign.LoginKey.P10
{
	public class SKFSignature : ISignatureFactory
	{
		private string pin;
		private string device;

		public SKFSignature(string device, string pin)
		{
			this.pin = pin;
			this.device = device;
		}

		public object AlgorithmDetails
		{
			get
			{
				var dOID = GMObjectIdentifiers.sm2sign_with_sm3;
				return new AlgorithmIdentifier(dOID);
			}
		}

		public IStreamCalculator CreateCalculator()
		{
			return new SKFSignatureCalculator(device, pin);
		}
	}
}
