/*
 * A location in an OFD package (GB/T 33190 ST_Loc): a path that starts with "/" from the package
 * root, any other path from the folder of the file that names it.
 */
namespace BouncyCastle.PRINERA.Core.BasicType
{
    public class ST_Loc
    {
        private readonly string loc;

        private ST_Loc(string loc)
        {
            this.loc = loc.Replace('\\', '/');
        }

        /// <summary>
        /// Backslashes become forward slashes; null gives null.
        /// </summary>
        public static ST_Loc GetInstance(string loc)
        {
            return loc == null ? null : new ST_Loc(loc);
        }

        /// <summary>
        /// The folder that holds this location: "Doc_0/Document.xml" gives "Doc_0",
        /// "/Doc_0.xml" gives "/" and "Document.xml" gives "", the current folder.
        /// </summary>
        public string Parent()
        {
            int i = loc.LastIndexOf('/');
            if (i < 0)
            {
                return "";
            }
            return i == 0 ? "/" : loc.Substring(0, i);
        }

        public override string ToString()
        {
            return loc;
        }
    }
}
