/*
 * Holds the signed content: version, the embedded seal, the signing time, the data hash as a bit
 * string, a property string and optional extensions. Reading needs at least five elements and
 * reads a sixth as ExtensionDatas when one is present. Writing emits the five required fields and
 * appends ExtDatas only when it is not null. An object read without extensions therefore
 * re-encodes to five elements. SES_Signature reads and writes this as its first element.
 */
using BouncyCastle.PRINERA.Reader;
using OFDSignature.PRINERA.GM.SES.V4;
using Org.BouncyCastle.Asn1;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BouncyCastle.PRINERA.GM.SES.V4
{
    public class TBS_Sign : Asn1Encodable
    {
        public DerInteger Version { get; set; }
        public SESeal Seal { get; set; }
        public DerGeneralizedTime TimeInfo { get; set; }
        public DerBitString DataHash { get; set; }
        public DerIA5String PropertyInfo { get; set; }
        public ExtensionDatas ExtDatas { get; set; }

        public TBS_Sign()
        {
        }

        public TBS_Sign(DerInteger version, SESeal eseal, DerGeneralizedTime timeInfo, DerBitString dataHash, DerIA5String propertyInfo, ExtensionDatas extDatas)
        {
            this.Version = version;
            this.Seal = eseal;
            this.TimeInfo = timeInfo;
            this.DataHash = dataHash;
            this.PropertyInfo = propertyInfo;
            this.ExtDatas = extDatas;
        }
        /// <summary>
        /// Fewer than five elements throws BadOFDException. Elements after the sixth are ignored: a
        /// seven-element sequence fills ExtDatas from position 5 and drops position 6.
        /// </summary>
        public TBS_Sign(Asn1Sequence seq)
        {
            if (seq.Count < 5)
                throw new BadOFDException("签名异常");
            Version = DerInteger.GetInstance(seq[0]);
            Seal = SESeal.GetInstance(seq[1]);
            TimeInfo = DerGeneralizedTime.GetInstance(seq[2]);
            DataHash = DerBitString.GetInstance(seq[3]);
            PropertyInfo = DerIA5String.GetInstance(seq[4]);
            if (seq.Count > 5)
                ExtDatas = ExtensionDatas.GetInstance(seq[5]);
        }
        /// <summary>
        /// Being internal, this can only be called within this assembly, for example by
        /// SES_Signature. Null gives null.
        /// </summary>
        internal static TBS_Sign GetInstance(object o)
        {
            if (o is TBS_Sign)
            {
                return (TBS_Sign)o;
            }
            if (o != null)
            {
                return new TBS_Sign(Asn1Sequence.GetInstance(o));
            }
            return null;
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v;
            // Capacity six covers the five required fields plus the optional extensions.
            v = new Asn1EncodableVector(6) { Version, Seal, TimeInfo, DataHash, PropertyInfo };
            if (ExtDatas != null)
                v.Add(ExtDatas);
            return new DerSequence(v);
        }
    }
}
