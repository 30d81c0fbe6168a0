/*
 * A font resource, as ITextFontInfo supplies it.
 */
namespace BouncyCastle.PRINERA.Core.BasicStructure.Res.Resources
{
    public class CT_Font
    {
    }
}
