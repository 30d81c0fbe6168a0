/*
 * Two-value enumeration, V1 and V4, used to pick between versions when parsing.
 */
namespace BouncyCastle.PRINERA.GM.SES.Parse
{
    public enum SESVersion
    {
        V1,
        V4
    }

}
