/*
 * One-call key operations for the PKCS#10 builders: each runs on a new HTUKeyUtil and closes its
 * handles afterwards.
 */
using Org.BouncyCastle.Crypto;

namespace BouncyCastle.PRINERA.Sign.UKey
{
    internal static class HTUKeyBuisiness
    {
        /// <summary>
        /// Makes a new SM2 key pair in the key's first container and returns its public key.
        /// </summary>
        internal static AsymmetricKeyParameter GenECCKeyPair(string device, string pin)
        {
            HTUKeyUtil util = new HTUKeyUtil();
            try
            {
                return util.GenECCKeyPair(device, pin);
            }
            finally
            {
                util.CloseHandler();
            }
        }

        /// <summary>
        /// Signs data on the key; the signature comes back DER-encoded.
        /// </summary>
        internal static byte[] ECCSignature(string device, string pin, byte[] data)
        {
            HTUKeyUtil util = new HTUKeyUtil();
            try
            {
                return util.ECCSignature(device, pin, data);
            }
            finally
            {
                util.CloseHandler();
            }
        }
    }
}
