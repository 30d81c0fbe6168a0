/*
 * The CommonData part of Document.xml; it holds the page area that pages without their own use.
 */
using System.Xml.Serialization;

namespace BouncyCastle.PRINERA.Core.BasicStructure.Document.CommonData
{
    public class CT_CommonData
    {
        [XmlElement("PageArea")]
        public CT_PageArea PageArea { get; set; }
    }
}
