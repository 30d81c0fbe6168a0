/*
 * Holds a version-1 signature: the signed content and the signature value over it, read from and
 * written as a two-element sequence in that order.
 */
using Org.BouncyCastle.Asn1;
using System;

namespace BouncyCastle.PRINERA.GM.SES.V1
{
    public class SES_Signature : Asn1Encodable
    {
        public TBS_Sign ToSign { get; set; }
        public DerBitString Signature { get; set; }

        public SES_Signature() { }

        public SES_Signature(Asn1Sequence seq)
        {
            ToSign = TBS_Sign.GetInstance(seq[0]);
            Signature = DerBitString.GetInstance(seq[1]);
        }

        public static SES_Signature GetInstance(Object o)
        {
            if (o == null)
                return null;
            if (o is SES_Signature)
                return (SES_Signature)o;
            return new SES_Signature(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(new Asn1EncodableVector(2) { ToSign, Signature });
        }
    }
}
