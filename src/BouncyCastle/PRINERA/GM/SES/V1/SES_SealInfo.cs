/*
 * Holds the seal information of a version-1 seal: the header, the seal's ID, its properties, its
 * picture and optional extension data. It is read from and written as a sequence in that order;
 * the extension data is read when a fifth element is present and written only when it is set.
 */
using BouncyCastle.PRINERA.GM.SES.V4;
using Org.BouncyCastle.Asn1;
using System;

namespace BouncyCastle.PRINERA.GM.SES.V1
{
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
        public SES_ESPictrueInfo Picture { get; set; }
        /// <summary>
        /// 扩展数据
        /// </summary>
        public ExtensionDatas ExtDatas { get; set; }

        public SES_SealInfo() { }

        public SES_SealInfo(Asn1Sequence seq)
        {
            Header = SES_Header.GetInstance(seq[0]);
            ESID = DerIA5String.GetInstance(seq[1]);
            Property = SES_ESPropertyInfo.GetInstance(seq[2]);
            Picture = SES_ESPictrueInfo.GetInstance(seq[3]);
            if (seq.Count > 4)
                ExtDatas = ExtensionDatas.GetInstance(seq[4]);
        }

        public static SES_SealInfo GetInstance(Object o)
        {
            if (o == null)
                return null;
            if (o is SES_SealInfo)
                return (SES_SealInfo)o;
            return new SES_SealInfo(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            // Writes the fields in the order the sequence constructor reads them.
            Asn1EncodableVector v = new Asn1EncodableVector(5) { Header, ESID, Property, Picture };
            if (ExtDatas != null)
                v.Add(ExtDatas);
            return new DerSequence(v);
        }
    }
}
