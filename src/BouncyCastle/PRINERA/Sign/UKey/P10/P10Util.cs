/*
 * Builds a PKCS#10 request for an SM2 key generated on the token and returns its DER encoding as
 * Base64; the subject's country is always "CN".
 */
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Pkcs;
using System;
using System.Collections;

namespace BouncyCastle.PRINERA.Sign.UKey.P10
{
    public class P10Util
    {
        public static string GenP10(string device, string pin, string O, string OU, string L, string ST, string CN) {
            IDictionary pairs = new Hashtable{
                {X509Name.C, "CN"},
                {X509Name.O, O},
                {X509Name.OU, OU},
                {X509Name.L, L},
                {X509Name.CN, CN},
                { X509Name.ST, ST}
            };
            // RDN order follows the Hashtable's key enumeration, not the initializer order.
            IList ordering = new ArrayList(pairs.Keys);
            X509Name subject = new X509Name(ordering, pairs);
            Pkcs10CertificationRequest p10Request = new Pkcs10CertificationRequest(new SKFSignature(device, pin), subject, HTUKeyBuisiness.GenECCKeyPair(device, pin), null);
            return Convert.ToBase64String(p10Request.GetEncoded());
        }
    }
}
