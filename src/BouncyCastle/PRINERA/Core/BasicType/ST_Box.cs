/*
 * A rectangle in an OFD document (GB/T 33190 ST_Box), written as "x y w h": the top-left corner,
 * then the width and height, in millimetres.
 */
using System;
using System.Globalization;
using System.Linq;

namespace BouncyCastle.PRINERA.Core.BasicType
{
    public class ST_Box : ICloneable
    {
        public double TopLeftX { get; set; }
        public double TopLeftY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// Throws FormatException unless the text holds four numbers.
        /// </summary>
        public static ST_Box GetInstance(string box)
        {
            double[] v = box.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (v.Length != 4)
            {
                throw new FormatException("ST_Box格式错误:" + box);
            }
            return new ST_Box() { TopLeftX = v[0], TopLeftY = v[1], Width = v[2], Height = v[3] };
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Join(" ", new[] { TopLeftX, TopLeftY, Width, Height }.Select(d => d.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
