/*
 * Holds seal properties: type, name, a certificate list kept as an undecoded sequence, and the
 * creation and validity times as UTC times. Reading requires exactly six elements, and writing
 * emits the same six in the same order. CertList stays a raw Asn1Sequence, so the caller decides
 * how to interpret its entries.
 */
using Org.BouncyCastle.Asn1;
using System;
using System.Runtime.CompilerServices;

namespace BouncyCastle.PRINERA.GM.SES.V1
{
    /// <summary>
    /// 印章属性信息
    /// </summary>
    public class SES_ESPropertyInfo : Asn1Encodable
    {
        /// <summary>
        /// These are the candidate values for Type, 1 and 2. Nothing here checks that Type holds
        /// one of them.
        /// </summary>
        public static readonly DerInteger OrgType = new DerInteger(1);
        public static readonly DerInteger PersonType = new DerInteger(2);

        /// <summary>
        /// 印章类型
        /// </summary>
        public DerInteger Type { get; set; }
        /// <summary>
        /// 印章名
        /// </summary>
        public DerUtf8String Name { get; set; }
        /// <summary>
        /// 证书列表
        /// </summary>
        public Asn1Sequence CertList { get; set; }
        /// <summary>
        /// 印章创建时间
        /// </summary>
        public DerUtcTime CreateDate { get; set; }
        /// <summary>
        /// 印章有效期开始时间
        /// </summary>
        public DerUtcTime ValidStart { get; set; }
        /// <summary>
        /// 印章有效期结束时间
        /// </summary>
        public DerUtcTime ValidEnd { get; set; }

        public SES_ESPropertyInfo() { }

        /// <summary>
        /// Any count other than six throws ArgumentException. Times are read with
        /// DerUtcTime.GetInstance, so a GeneralizedTime element at positions 3 to 5 is rejected.
        /// </summary>
        public SES_ESPropertyInfo(Asn1Sequence seq)
        {
            if (!(seq.Count == 6))
                throw new ArgumentException("电子印章数据格式异常");
            Type = DerInteger.GetInstance(seq[0]);
            Name = DerUtf8String.GetInstance(seq[1]);
            CertList = Asn1Sequence.GetInstance(seq[2]);
            CreateDate = DerUtcTime.GetInstance(seq[3]);
            ValidStart = DerUtcTime.GetInstance(seq[4]);
            ValidEnd = DerUtcTime.GetInstance(seq[5]);
        }

        public static SES_ESPropertyInfo GetInstance(Object o)
        {
            if (o == null)
                return null;
            if (o is SES_ESPropertyInfo)
                return (SES_ESPropertyInfo)o;
            return new SES_ESPropertyInfo(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v;
            // Writes the fields in the order the sequence constructor reads them.
            v = new Asn1EncodableVector(6) { Type, Name, CertList, CreateDate, ValidStart, ValidEnd };
            return new DerSequence(v);
        }
    }
}
