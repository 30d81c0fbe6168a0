/*
 * A page area (GB/T 33190 CT_PageArea); its PhysicalBox is the size of the page.
 */
using BouncyCastle.PRINERA.Core.BasicType;
using System.Xml.Serialization;

namespace BouncyCastle.PRINERA.Core.BasicStructure.Document.CommonData
{
    public class CT_PageArea
    {
        [XmlElement("PhysicalBox")]
        public string PhysicalBox { get; set; }

        public ST_Box GetPhysicalBox()
        {
            return ST_Box.GetInstance(PhysicalBox);
        }
    }
}
