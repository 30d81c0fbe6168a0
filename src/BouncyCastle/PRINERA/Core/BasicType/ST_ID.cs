/*
 * An object identifier in an OFD document (GB/T 33190 ST_ID), a positive integer unique in the
 * document.
 */
namespace BouncyCastle.PRINERA.Core.BasicType
{
    public class ST_ID
    {
        private readonly long id;

        private ST_ID(long id)
        {
            this.id = id;
        }

        /// <summary>
        /// Throws FormatException when the text is not a number.
        /// </summary>
        public static ST_ID GetInstance(string id)
        {
            return id == null ? null : new ST_ID(long.Parse(id.Trim()));
        }

        public override string ToString()
        {
            return id.ToString();
        }
    }
}
