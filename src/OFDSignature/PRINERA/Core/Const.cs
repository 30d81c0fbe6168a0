/*
 * Holds the ofd XML prefix, its colon-qualified form and the namespace URI.
 */
namespace OFDSignature.PRINERA.Core
{
    public class Const
    {
        public static readonly string OFD_VALUE = "ofd";
        public static readonly string OFD_Q = "ofd:";
        public const string OFD_NAMESPACE_URI = "http://www.ofdspec.org/2016";
    }
}
