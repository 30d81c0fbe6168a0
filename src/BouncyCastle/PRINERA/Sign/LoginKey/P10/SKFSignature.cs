/*
 * Gives Bouncy Castle the SM3withSM2 algorithm identifier and, on each request, a new calculator
 * that signs on the key with the stored device name and PIN.
 */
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
				var dOID = X509Utilities.GetAlgorithmOid("SM3withSM2");
				return X509Utilities.GetSigAlgID(dOID, "SM3withSM2");
			}
		}

		public IStreamCalculator CreateCalculator()
		{
			return new SKFSignatureCalculator(device, pin);
		}
	}
}
