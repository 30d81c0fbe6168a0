/*
 * Holds an electronic seal as a pair: the seal info and its sign info. It is read from and written
 * as a two-element sequence in that order. TBS_Sign embeds it as its second element.
 */
using Org.BouncyCastle.Asn1;
using System;
using System.Runtime.CompilerServices;

namespace BouncyCastle.PRINERA.GM.SES.V1
{
    public class SESeal : Asn1Encodable
    {
        public SES_SealInfo ESealInfo { get; set; }
        public SES_SignInfo SignInfo { get; set; }
        public SESeal()
        {
        }

        public SESeal(Asn1Sequence seq)
        {
            // Any count other than two throws ArgumentException. Each element is then handed to
            // its own GetInstance.
            if (!(seq.Count == 2))
                throw new ArgumentException("电子印章数据格式异常");
            ESealInfo = SES_SealInfo.GetInstance(seq[0]);
            SignInfo = SES_SignInfo.GetInstance(seq[1]);
        }

        public static SESeal GetInstance(Object o)
        {
            if (o is SESeal)
            {
                return (SESeal)o;
            }
            else if (o != null)
            {
                return new SESeal(Asn1Sequence.GetInstance(o));
            }
            return null;
        }

        public override Asn1Object ToAsn1Object()
        {
            // Writes the two parts in the order the sequence constructor reads them.
            Asn1EncodableVector v = new Asn1EncodableVector() { ESealInfo, SignInfo };
            return new DerSequence(v);
        }
    }
}
