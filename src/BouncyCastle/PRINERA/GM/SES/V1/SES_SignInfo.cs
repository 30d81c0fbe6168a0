/*
 * Holds the seal maker's signature over a version-1 seal: the maker's certificate, the signature
 * algorithm and the signed value, read from and written as a three-element sequence in that order.
 */
using Org.BouncyCastle.Asn1;
using System;

namespace BouncyCastle.PRINERA.GM.SES.V1
{
    public class SES_SignInfo : Asn1Encodable
    {
        /// <summary>
        /// 制章人证书
        /// </summary>
        public Asn1OctetString Cert { get; set; }
        /// <summary>
        /// 签名算法标识
        /// </summary>
        public DerObjectIdentifier SignatureAlgorithm { get; set; }
        /// <summary>
        /// 签名值
        /// </summary>
        public DerBitString SignData { get; set; }

        public SES_SignInfo() { }

        public SES_SignInfo(Asn1Sequence seq)
        {
            Cert = Asn1OctetString.GetInstance(seq[0]);
            SignatureAlgorithm = DerObjectIdentifier.GetInstance(seq[1]);
            SignData = DerBitString.GetInstance(seq[2]);
        }

        public static SES_SignInfo GetInstance(Object o)
        {
            if (o == null)
                return null;
            if (o is SES_SignInfo)
                return (SES_SignInfo)o;
            return new SES_SignInfo(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(new Asn1EncodableVector(3) { Cert, SignatureAlgorithm, SignData });
        }
    }
}
