/*
 * Routes the bytes Bouncy Castle wants signed to the key. The request encoding is written to the
 * calculator's Stream, which is an SKFSignerSink. GetResult wraps that sink, and Collect passes
 * the array it holds, with the device name and PIN, to HTUKeyBuisiness.ECCSignature. Collect must
 * run after the write, since the sink holds nothing before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BouncyCastle.PRINERA.Sign.UKey;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.IO;

namespace BouncyCastle.PRINERA.Sign.LoginKey.P10
{
	public class SKFSignatureCalculator : IStreamCalculator
	{
		private SKFSignerSink signerSink = new SKFSignerSink();
		private string pin;
		private string device;

		public SKFSignatureCalculator(string device, string pin)
		{
			this.pin = pin;
			this.device = device;
		}

		public Stream Stream
		{
			get
			{
				return signerSink;
			}
		}

		public object GetResult()
		{
			return new SKFSignatureResult(signerSink, device, pin);
		}
	}

	public class SKFSignatureResult : IBlockResult
	{
		private SKFSignerSink signerSink;
		private string pin;
		private string device;

		public SKFSignatureResult(SKFSignerSink signerSink, string device, string pin)
		{
			this.pin = pin;
			this.device = device;
			this.signerSink = signerSink;
		}

		public byte[] Collect()
		{
			return HTUKeyBuisiness.ECCSignature(device, pin, signerSink.buffer);
		}

		/// <summary>
		/// Throws if sig has no room for the whole signature from sigOff on; otherwise returns the
		/// number of bytes copied.
		/// </summary>
		public int Collect(byte[] sig, int sigOff)
		{
			byte[] tmp = Collect();
			tmp.CopyTo(sig, sigOff);
			return tmp.Length;
		}
	}

	public class SKFSignerSink : BaseOutputStream
	{
		public byte[] buffer;

		public override void Write(byte[] buffer, int offset, int count)
		{
			// Keeps a reference to the caller's array rather than a copy, and a later Write
			// replaces it.
			this.buffer = buffer;
		}
	}
}
