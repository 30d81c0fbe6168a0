/*
 * A document entry of OFD.xml: where the document's Document.xml lies, and where its signature
 * list Signatures.xml lies, both from the package root.
 */
using BouncyCastle.PRINERA.Core.BasicType;
using System.Xml.Serialization;

namespace BouncyCastle.PRINERA.Core.BasicStructure.OFDObj
{
    public class DocBody
    {
        [XmlElement("DocRoot")]
        public string DocRoot { get; set; }

        [XmlElement("Signatures")]
        public string Signatures { get; set; }

        public ST_Loc GetDocRoot()
        {
            return ST_Loc.GetInstance(DocRoot);
        }

        /// <summary>
        /// Null when the document has no signature list.
        /// </summary>
        public ST_Loc GetSignatures()
        {
            return ST_Loc.GetInstance(Signatures);
        }
    }
}
