/*
 * A document's signature list Signatures.xml (GB/T 33190 18.1): one Signature entry per
 * signature, with its ID, its type and the location of its Signature.xml.
 */
using OFDSignature.PRINERA.Core;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BouncyCastle.PRINERA.Core.Signs
{
    [XmlRoot("Signatures", Namespace = Const.OFD_NAMESPACE_URI)]
    public class Signatures
    {
        [XmlElement("Signature")]
        public List<Signature> Signature { get; set; }
    }

    public class Signature
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }

        /// <summary>
        /// Seal when the entry leaves it out.
        /// </summary>
        [XmlAttribute("Type")]
        public SignType Type { get; set; }

        [XmlAttribute("BaseLoc")]
        public string BaseLoc { get; set; }
    }
}
