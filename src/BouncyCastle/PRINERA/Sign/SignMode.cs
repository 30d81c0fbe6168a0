/*
 * Two-value enumeration of signing modes, WholeProtected and ContinueSign.
 */
namespace BouncyCastle.PRINERA.Sign
{
    public enum SignMode
    {
        WholeProtected,
        ContinueSign
    }
}
