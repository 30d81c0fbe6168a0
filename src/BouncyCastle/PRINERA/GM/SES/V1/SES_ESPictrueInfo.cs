/*
 * Holds a seal picture: a type string, the image bytes, and a width and height. It is read from
 * and written as a four-element sequence in that order. There is no constructor that takes the
 * fields, so values are set through the properties.
 */
using Org.BouncyCastle.Asn1;
using System;
using System.Runtime.CompilerServices;

namespace BouncyCastle.PRINERA.GM.SES.V1
{
    public class SES_ESPictrueInfo : Asn1Encodable
    {
        public DerIA5String Type { get; set; }
        public Asn1OctetString Data { get; set; }
        public DerInteger Width { get; set; }
        public DerInteger Height { get; set; }

        public SES_ESPictrueInfo() { }

        /// <summary>
        /// Any count other than four throws ArgumentException before any element is read.
        /// </summary>
        public SES_ESPictrueInfo(Asn1Sequence seq)
        {
            if (!(seq.Count == 4))
                throw new ArgumentException("电子印章图片数据格式异常");
            Type = DerIA5String.GetInstance(seq[0]);
            Data = Asn1OctetString.GetInstance(seq[1]);
            Width = DerInteger.GetInstance(seq[2]);
            Height = DerInteger.GetInstance(seq[3]);
        }

        public static SES_ESPictrueInfo GetInstance(Object o)
        {
            if (o == null)
                return null;
            if (o is SES_ESPictrueInfo)
                return (SES_ESPictrueInfo)o;
            return new SES_ESPictrueInfo(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            // Writes the fields in the order the sequence constructor reads them.
            return new DerSequence(new Asn1EncodableVector(4) { Type, Data, Width, Height });
        }
    }
}
