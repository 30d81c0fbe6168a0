/*
 * A stamp's appearance on a page, as IStampAppearance returns it.
 */
namespace BouncyCastle.PRINERA.Core.Signs.Appearance
{
    public class StampAnnot
    {
    }
}
