/*
 * Holds a signature over a TBS_Sign block: the signed content, the certificate bytes, the
 * signature algorithm OID, the signature value and an optional timestamp. Reading takes four
 * elements, or five with TimeStamp as the fifth. Writing emits the four fields and appends
 * TimeStamp as a fifth only when it is set.
 */
using BouncyCastle.PRINERA.Reader;
using OFDSignature.PRINERA.GM.SES.V4;
using Org.BouncyCastle.Asn1;
using System;
using System.Runtime.CompilerServices;

namespace BouncyCastle.PRINERA.GM.SES.V4
{
    public class SES_Signature : Asn1Encodable
    {
        public TBS_Sign ToSign { get; set; }
        public Asn1OctetString Cert { get; set; }
        public DerObjectIdentifier SignatureAlgID { get; set; }
        public DerBitString Signature { get; set; }
        public DerBitString TimeStamp { get; set; }

        public SES_Signature()
        {
        }

        public SES_Signature(TBS_Sign toSign, Asn1OctetString cert, DerObjectIdentifier signatureAlgID, DerBitString signature, DerBitString timeStamp)
        {
            this.ToSign = toSign;
            this.Cert = cert;
            this.SignatureAlgID = signatureAlgID;
            this.Signature = signature;
            this.TimeStamp = timeStamp;
        }

        /// <summary>
        /// Any count other than four or five throws BadOFDException before a field is read. The
        /// positions are signed content, certificate, algorithm OID, signature value and timestamp.
        /// </summary>
        public SES_Signature(Asn1Sequence seq)
        {
            if (!(seq.Count == 4 || seq.Count == 5))
                throw new BadOFDException("签名错误");
            ToSign = TBS_Sign.GetInstance(seq[0]);
            Cert = Asn1OctetString.GetInstance(seq[1]);
            SignatureAlgID = DerObjectIdentifier.GetInstance(seq[2]);
            Signature = DerBitString.GetInstance(seq[3]);
            if (seq.Count == 5)
                TimeStamp = DerBitString.GetInstance(seq[4]);
        }
        /// <summary>
        /// Null gives null and an existing instance is returned unchanged. Anything else is
        /// converted to a sequence and must have four or five elements.
        /// </summary>
        public static SES_Signature GetInstance(Object o)
        {
            if (o == null)
                return null;

            if (o is SES_Signature)
            {
                return (SES_Signature)o;
            }
            return new SES_Signature(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v;
            // Capacity five leaves room for the optional timestamp. When TimeStamp is null the
            // output is a four-element sequence.
            v = new Asn1EncodableVector(5) { ToSign, Cert, SignatureAlgID, Signature };
            if (TimeStamp != null)
            {

                v.Add(TimeStamp);
            }
            return new DerSequence(v);
        }
    }
}
