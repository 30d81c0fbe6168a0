/*
 * A document's Document.xml (GB/T 33190 7.5): the common data with the default page area, and
 * the page list, whose locations are relative to this file's folder.
 */
using BouncyCastle.PRINERA.Core.BasicStructure.Document.CommonData;
using BouncyCastle.PRINERA.Core.BasicStructure.Document.Pages;
using OFDSignature.PRINERA.Core;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BouncyCastle.PRINERA.Core.BasicStructure.Document
{
    [XmlRoot("Document", Namespace = Const.OFD_NAMESPACE_URI)]
    public class Document
    {
        [XmlElement("CommonData")]
        public CT_CommonData CommonData { get; set; }

        [XmlArray("Pages")]
        [XmlArrayItem("Page")]
        public List<Page> Pages { get; set; }
    }
}
