/*
 * Holds a seal picture: an IA5 type string, the raw image bytes as an octet string, and an integer
 * width and height. It is read from a four-element DER sequence in the order type, data, width,
 * height. It is written back in that same order, so the reader and ToAsn1Object must stay in step.
 */
using Org.BouncyCastle.Asn1;
using System;
using System.Runtime.CompilerServices;

namespace BouncyCastle.PRINERA.GM.SES.V4
{
    public class SES_ESPictureInfo : Asn1Encodable
    {
        public DerIA5String Type { get; set; }
        public Asn1OctetString Data { get; set; }
        public DerInteger Width { get; set; }
        public DerInteger Height { get; set; }

        public SES_ESPictureInfo() { }
        public SES_ESPictureInfo(DerIA5String type, Asn1OctetString data, DerInteger width, DerInteger height)
        {
            this.Type = type;
            this.Data = data;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Reads positions 0 to 3 without checking the count, so a shorter sequence fails on the
        /// missing index and extra elements are ignored.
        /// </summary>
        public SES_ESPictureInfo(Asn1Sequence seq)
        {
            Type = DerIA5String.GetInstance(seq[0]);
            Data = Asn1OctetString.GetInstance(seq[1]);
            Width = DerInteger.GetInstance(seq[2]);
            Height = DerInteger.GetInstance(seq[3]);
        }

        /// <summary>
        /// Null gives null and an existing instance is returned unchanged. Anything else must be
        /// accepted by Asn1Sequence.GetInstance.
        /// </summary>
        public static SES_ESPictureInfo GetInstance(Object o)
        {
            if (o == null)
                return null;
            if (o is SES_ESPictureInfo)
                return (SES_ESPictureInfo)o;
            return new SES_ESPictureInfo(Asn1Sequence.GetInstance(o));
        }
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector(4);
            v.Add(Type);
            v.Add(Data);
            v.Add(Width);
            v.Add(Height);
            DerSequence seq = new DerSequence(v);
            return seq;
        }

    }
}
