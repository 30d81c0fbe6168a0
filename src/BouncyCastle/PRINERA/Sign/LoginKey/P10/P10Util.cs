/*
 * Builds a Base64 PKCS#10 certificate request whose subject comes from the given names and whose
 * signature is made on the key through SKFSignature.
 */
using BouncyCastle.PRINERA.Sign.UKey;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Pkcs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace BouncyCastle.PRINERA.Sign.LoginKey.P10
{
	public class P10Util
	{
		// 获取P10
		public static string GenP10(string device, string pin, string O, string OU, string L, string ST, string CN)
		{
			// The country attribute is fixed. The subject's attribute order follows the
			// Hashtable's key enumeration, not the order written here.
			IDictionary attrs = new Hashtable() { { X509Name.C, "CN" }, { X509Name.O, O }, { X509Name.OU, OU }, { X509Name.L, L }, { X509Name.CN, CN }, { X509Name.ST, ST } };
			X509Name subject = new X509Name(new ArrayList(attrs.Keys), attrs);

			// The constructor DER-encodes the request info and has SKFSignature sign it, after
			// GenECCKeyPair has returned the public key.
			Pkcs10CertificationRequest pkcs10 = new Pkcs10CertificationRequest(
						new SKFSignature(device, pin), subject,
						HTUKeyBuisiness.GenECCKeyPair(device, pin), null);
			return Convert.ToBase64String(pkcs10.GetEncoded());
		}

	}
}
