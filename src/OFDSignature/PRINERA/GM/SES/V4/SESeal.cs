/*
 * Maps the GM/T 0031-2014 electronic seal structure to BouncyCastle ASN.1 objects. SESeal holds the
 * seal information, the maker's certificate, the signature algorithm OID and the maker's signature,
 * and SES_SealInfo holds the header, seal ID, property and picture parts. Each type is read from an
 * ASN.1 sequence by position through GetInstance and written back by ToAsn1Object in the same
 * order, so a parsed object re-encodes with its fields in their original order. Equality and
 * hashing follow the DER encoding.
 */
using Org.BouncyCastle.Asn1;
using BouncyCastle.PRINERA.GM.SES.V4;

namespace OFDSignature.PRINERA.GM.SES.V4
{
    /// <summary>
    /// GM/T 0031-2014安全电子签章密码技术规范
    /// 6.2.2	电子印章数据格式
    /// </summary>
    public class SESeal : Asn1Encodable
    {
        /// <summary>
        /// 电子印章信息数据结构
        /// </summary>
        public SES_SealInfo SealInfo { get; set; }
        /// <summary>
        /// 电子印章制作单位数字证书
        /// </summary>
        public Asn1OctetString Cert { get; set; }
        /// <summary>
        /// 签名算法标识符
        /// </summary>
        public DerObjectIdentifier SignAlgID { get; set; }
        /// <summary>
        /// 电子印章制作单位签名
        /// </summary>
        public DerBitString SignedValue { get; set; }

        public SESeal() { }
        /// <summary>
        /// Reads the elements by position, so the sequence must hold at least four elements in the
        /// order seal info, certificate, algorithm OID, signed value.
        /// </summary>
        public SESeal(Asn1Sequence seq)
        {
            SealInfo = SES_SealInfo.GetInstance(seq[0]);
            Cert = Asn1OctetString.GetInstance(seq[1]);
            SignAlgID = DerObjectIdentifier.GetInstance(seq[2]);
            SignedValue = DerBitString.GetInstance(seq[3]);
        }
        /// <summary>
        /// Returns the same object when it is already a SESeal, parses any other non-null input as
        /// a sequence, and returns null for null input; input that is not a sequence makes
        /// Asn1Sequence.GetInstance throw.
        /// </summary>
        public static SESeal GetInstance(object o)
        {
            if (o is SESeal)
            {
                return (SESeal)o;
            }
            if (o != null)
            {
                return new SESeal(Asn1Sequence.GetInstance(o));
            }

            return null;
        }

        /// <summary>
        /// Wraps the four fields in a DER sequence in the order the sequence constructor reads
        /// them; changing this order would stop parsed seals from encoding back to the same layout.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector tmp = new Asn1EncodableVector(4);
            tmp.Add(SealInfo);
            tmp.Add(Cert);
            tmp.Add(SignAlgID);
            tmp.Add(SignedValue);
            return new DerSequence(tmp);
        }
    }
    public class SES_SealInfo : Asn1Encodable
    {
        /// <summary>
        /// 文件头
        /// </summary>
        public SES_Header Header { get; set; }
        /// <summary>
        /// 电子印章ID标识
        /// </summary>
        public DerIA5String ESID { get; set; }
        /// <summary>
        /// 电子印章属性信息
        /// </summary>
        public SES_ESPropertyInfo Property { get; set; }
        /// <summary>
        /// 电子印章图片数据
        /// </summary>
        public SES_ESPictureInfo Picture { get; set; }

        public SES_SealInfo() { }

        public SES_SealInfo(SES_Header header, DerIA5String esID, SES_ESPropertyInfo property, SES_ESPictureInfo picture)
        {
            Header = header;
            ESID = esID;
            Property = property;
            Picture = picture;
        }

        /// <summary>
        /// Uses the same positional rule as SESeal: header, ID, property and picture at indexes 0
        /// to 3.
        /// </summary>
        public SES_SealInfo(Asn1Sequence seq)
        {
            Header = SES_Header.GetInstance(seq[0]);
            ESID = DerIA5String.GetInstance(seq[1]);
            Property = SES_ESPropertyInfo.GetInstance(seq[2]);
            Picture = SES_ESPictureInfo.GetInstance(seq[3]);
        }
        public static SES_SealInfo GetInstance(object o)
        {
            if (o is SES_SealInfo)
            {
                return (SES_SealInfo)o;
            }
            if (o != null)
            {
                return new SES_SealInfo(Asn1Sequence.GetInstance(o));
            }

            return null;
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector tmp = new Asn1EncodableVector(5);
            tmp.Add(Header);
            tmp.Add(ESID);
            tmp.Add(Property);
            tmp.Add(Picture);
            return new DerSequence(tmp);
        }
    }
}
