/*
 * Contract that, given an OFDReader and an AtomicSignID, returns the list of StampAnnot items to
 * place.
 */
using BouncyCastle.PRINERA.Core.Signs.Appearance;
using BouncyCastle.PRINERA.Reader;
using System.Collections.Generic;

namespace BouncyCastle.PRINERA.Sign.Stamppos
{
    public interface IStampAppearance
    {
        List<StampAnnot> GetAppearance(OFDReader ctx, AtomicSignID idProvider);
    }
}
