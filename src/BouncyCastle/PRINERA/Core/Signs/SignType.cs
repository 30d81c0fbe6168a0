/*
 * Two kinds of signature, Seal and Sign, passed through signing and validation interfaces.
 */
namespace BouncyCastle.PRINERA.Core.Signs
{
    public enum SignType
    {
        Seal,
        Sign
    }
}
