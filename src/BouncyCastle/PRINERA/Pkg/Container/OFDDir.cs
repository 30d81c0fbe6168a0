/*
 * The folder an OFD package was unzipped into: its entry file OFD.xml, read on first use, and
 * the default document that OFD.xml's DocBody names.
 */
using BouncyCastle.PRINERA.Core.BasicStructure.OFDObj;
using BouncyCastle.PRINERA.Core.BasicType;
using System.IO;

namespace BouncyCastle.PRINERA.Pkg.Container
{
    public class OFDDir
    {
        private OFD ofd;

        public DirectoryInfo Dir { get; }

        public OFDDir(DirectoryInfo dir)
        {
            Dir = dir;
        }

        /// <summary>
        /// The parsed OFD.xml; reading it throws when the file is missing or malformed.
        /// </summary>
        public OFD Ofd
        {
            get
            {
                if (ofd == null)
                {
                    ofd = new ResourceLocation(this).Get<OFD>(ST_Loc.GetInstance("/OFD.xml"));
                }
                return ofd;
            }
        }

        /// <summary>
        /// The default document, the one in OFD.xml's DocBody.
        /// </summary>
        public DocDir ObtainDocDefault()
        {
            var doc = new ResourceLocation(this).Get<Core.BasicStructure.Document.Document>(Ofd.DocBody.GetDocRoot());
            return new DocDir() { Document = doc };
        }
    }
}
