/*
 * Enumerates four sides of a rectangle: Left, Right, Top and Bottom.
 */
namespace BouncyCastle.PRINERA.Sign.Stamppos
{
    public enum Side
    {
        Left, Right, Top, Bottom
    }

}
