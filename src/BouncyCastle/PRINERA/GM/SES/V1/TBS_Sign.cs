/*
 * Holds the signed content of a version-1 signature: version, the embedded seal, the signing
 * time, the data hash, a property string, the signer's certificate and the signature algorithm,
 * read from and written as a seven-element sequence in that order.
 */
using Org.BouncyCastle.Asn1;
using System;

namespace BouncyCastle.PRINERA.GM.SES.V1
{
    public class TBS_Sign : Asn1Encodable
    {
        public DerInteger Version { get; set; }
        public SESeal ESeal { get; set; }
        public DerBitString TimeInfo { get; set; }
        public DerBitString DataHash { get; set; }
        public DerIA5String PropertyInfo { get; set; }
        /// <summary>
        /// 签章人证书
        /// </summary>
        public Asn1OctetString Cert { get; set; }
        public DerObjectIdentifier SignatureAlgorithm { get; set; }

        public TBS_Sign() { }

        public TBS_Sign(Asn1Sequence seq)
        {
            Version = DerInteger.GetInstance(seq[0]);
            ESeal = SESeal.GetInstance(seq[1]);
            TimeInfo = DerBitString.GetInstance(seq[2]);
            DataHash = DerBitString.GetInstance(seq[3]);
            PropertyInfo = DerIA5String.GetInstance(seq[4]);
            Cert = Asn1OctetString.GetInstance(seq[5]);
            SignatureAlgorithm = DerObjectIdentifier.GetInstance(seq[6]);
        }

        public static TBS_Sign GetInstance(Object o)
        {
            if (o == null)
                return null;
            if (o is TBS_Sign)
                return (TBS_Sign)o;
            return new TBS_Sign(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            return new DerSequence(new Asn1EncodableVector(7) { Version, ESeal, TimeInfo, DataHash, PropertyInfo, Cert, SignatureAlgorithm });
        }
    }
}
