/*
 * A finite field built over a subfield, exposing that Subfield and the extension Degree.
 */
using System;
namespace Org.BouncyCastle.Math.Field
{

    public interface IExtensionField : IFiniteField
    {
        IFiniteField Subfield { get; }
        int Degree { get; }
    }
}
