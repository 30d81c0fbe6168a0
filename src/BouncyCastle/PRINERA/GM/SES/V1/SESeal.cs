/*
 * Holds an electronic seal as a pair: the seal info and its sign info. It is read from and written
 * as a two-element sequence in that order. TBS_Sign embeds it as its second element.
 */
using Org.BouncyCastle.Asn1;
using System;
using System.Runtime.CompilerServices;

namespace BouncyCastle.PRINERA.GM.SES.V1
{
    public class SESeal : Asn1Object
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

        public static new SESeal GetInstance(Object o)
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

        /// <summary>
        /// Equality is by object identity, and the hash code matches it.
        /// </summary>
        protected override bool Asn1Equals(Asn1Object asn1Object)
        {
            return ReferenceEquals(this, asn1Object);
        }

        protected override int Asn1GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        internal override void Encode(DerOutputStream derOut)
        {
            // Writes the two parts in the order the sequence constructor reads them.
            Asn1EncodableVector v = new Asn1EncodableVector() { ESealInfo, SignInfo };
            derOut.WriteObject(new DerSequence(v));
        }
    }
}
