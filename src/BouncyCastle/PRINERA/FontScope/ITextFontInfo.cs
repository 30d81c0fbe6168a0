/*
 * Contract that supplies a CT_Font together with letter-spacing and font-size values.
 */
using BouncyCastle.PRINERA.Core.BasicStructure.Res.Resources;

namespace BouncyCastle.PRINERA.FontScope
{
    public interface ITextFontInfo
    {
        CT_Font GetFont();
        double GetLetterSpace();
        double GetFontSize();

    }
}
