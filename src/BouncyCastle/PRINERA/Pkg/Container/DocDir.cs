/*
 * A document of an OFD package, as OFDDir.ObtainDocDefault gives it: its parsed Document.xml.
 */
namespace BouncyCastle.PRINERA.Pkg.Container
{
    public class DocDir
    {
        public Core.BasicStructure.Document.Document Document { get; set; }
    }
}
