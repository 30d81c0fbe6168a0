/*
 * A page: as an entry of Document.xml's page list it has an ID and the BaseLoc of its page file;
 * read from that page file it has the page's own Area, when it sets one.
 */
using BouncyCastle.PRINERA.Core.BasicStructure.Document.CommonData;
using BouncyCastle.PRINERA.Core.BasicType;
using OFDSignature.PRINERA.Core;
using System.Xml.Serialization;

namespace BouncyCastle.PRINERA.Core.BasicStructure.Document.Pages
{
    [XmlRoot("Page", Namespace = Const.OFD_NAMESPACE_URI)]
    public class Page
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }

        [XmlAttribute("BaseLoc")]
        public string BaseLoc { get; set; }

        [XmlElement("Area")]
        public CT_PageArea Area { get; set; }

        public ST_ID GetID()
        {
            return ST_ID.GetInstance(ID);
        }

        public ST_Loc GetBaseLoc()
        {
            return ST_Loc.GetInstance(BaseLoc);
        }
    }
}
