/*
 * Keeps a reference to the array of the latest Write call, ignoring offset and count.
 */
using Org.BouncyCastle.Utilities.IO;

namespace BouncyCastle.PRINERA.Sign.UKey.P10
{
    public class SKFSignerSink : BaseOutputStream
    {
        public byte[] buffer;

        public override void Write(byte[] buffer, int offset, int count) {
            this.buffer = buffer;
        }
    }
}
