/*
 * Represents one digest entry as a two-element ASN.1 sequence holding a printable-string type
 * label and an octet-string value, and converts it in both directions.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Utilities;
using System;

namespace BouncyCastle.PRINERA.GM.SES.V4
{
    public class CertDigestObj : Asn1Encodable
    {
        /// <summary>
        /// 摘要sha256 对应oid值   DigestAlgorithmPrefix.id_Digest_SHA2_256
        /// </summary>
        public DerPrintableString Type { get; set; }
        public Asn1OctetString Value { get; set; }

        public CertDigestObj()
        {
        }

        public CertDigestObj(DerPrintableString type, Asn1OctetString value)
        {
            this.Type = type;
            this.Value = value;
        }

        /// <summary>
        /// Reads only the first two elements, so fewer than two throws on indexing and any more are
        /// ignored. An element of the wrong type fails in the GetInstance calls.
        /// </summary>
        public CertDigestObj(Asn1Sequence seq)
        {
            this.Type = DerPrintableString.GetInstance(seq[0]);
            this.Value = Asn1OctetString.GetInstance(seq[1]);
        }

        public static CertDigestObj GetInstance(object o)
        {
            if (o is CertDigestObj)
            {
                return (CertDigestObj)o;
            }
            if (o != null)
            {
                return new CertDigestObj(Asn1Sequence.GetInstance(o));
            }

            return null;
        }

        /// <summary>
        /// Writes Type and then Value, the order the sequence constructor expects, so the encoding
        /// parses back as the same pair.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector vector = new Asn1EncodableVector(2);
            vector.Add(Type);
            vector.Add(Value);
            DerSequence seq = new DerSequence(vector);
            return seq;
        }
    }
}
