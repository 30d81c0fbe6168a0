/*
 * The package's entry file OFD.xml (GB/T 33190 7.4), read with XmlSerializer in the OFD
 * namespace; OFDReader uses its DocBody, the default document.
 */
using System.Xml.Serialization;
using OFDSignature.PRINERA.Core;

namespace BouncyCastle.PRINERA.Core.BasicStructure.OFDObj
{
    [XmlRoot("OFD", Namespace = Const.OFD_NAMESPACE_URI)]
    public class OFD
    {
        [XmlElement("DocBody")]
        public DocBody DocBody { get; set; }
    }
}
