/*
 * Holds one SM4 key and IV, both fixed at construction, and passes whole buffers through a single
 * Bouncy Castle buffered cipher. The first constructor uses SM4 in CBC mode with PKCS7 padding.
 * The second takes the transformation string from the caller but still builds an SM4 key. Each
 * transform call resets and re-initialises the shared cipher before DoFinal.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace BouncyCastle.PRINERA.Common
{
    public class SM4
    {
        KeyParameter key;
        ParametersWithIV parametersWithIV;
        private IBufferedCipher inCipher;

        public SM4(byte[] keyBytes, byte[] iv)
        {
            key = ParameterUtilities.CreateKeyParameter("SM4", keyBytes);
            parametersWithIV = new ParametersWithIV(key, iv);
            inCipher = CipherUtilities.GetCipher("SM4/CBC/PKCS7Padding");
        }

        public SM4(byte[] keyBytes, byte[] iv, string algorithm)
        {
            key = ParameterUtilities.CreateKeyParameter("SM4", keyBytes);
            parametersWithIV = new ParametersWithIV(key, iv);
            // The algorithm string must name a transformation that CipherUtilities knows, and it
            // must work with an SM4 key.
            inCipher = CipherUtilities.GetCipher(algorithm);
        }

        public byte[] Decrypt(byte[] data)
        {
            // Re-initialising on every call restarts from the stored IV, so an output does not
            // depend on earlier calls.
            inCipher.Reset();
            inCipher.Init(false, parametersWithIV);
            return inCipher.DoFinal(data);
        }

        public byte[] Encrypt(byte[] data)
        {
            inCipher.Reset();
            inCipher.Init(true, parametersWithIV);
            return inCipher.DoFinal(data);
        }
    }
}
