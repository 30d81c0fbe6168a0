/*
 * The source of signature IDs that IStampAppearance is handed.
 */
namespace BouncyCastle.PRINERA.Sign
{
    public class AtomicSignID
    {
    }
}
