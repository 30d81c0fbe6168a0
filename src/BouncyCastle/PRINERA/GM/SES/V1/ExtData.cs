/*
 * Holds one extension entry: an object identifier, a critical flag and the value as an octet
 * string, read from and written as a three-element sequence in that order. Critical defaults to
 * DerBoolean.False, is taken from position 1 when reading, and is always written, so the flag is
 * never omitted from the output.
 */
using Org.BouncyCastle.Asn1;
using System;
using System.Runtime.CompilerServices;

namespace BouncyCastle.PRINERA.GM.SES.V1
{
    public class ExtData : Asn1Encodable
    {
        public DerObjectIdentifier ExtnID { get; set; }
        public DerBoolean Critical { get; set; } = DerBoolean.False;
        public Asn1OctetString ExtnValue { get; set; }
        public ExtData() { }
        public ExtData(DerObjectIdentifier extID, DerBoolean critical, DerOctetString extValue)
        {
            this.ExtnID = extID;
            this.Critical = critical;
            this.ExtnValue = extValue;
        }

        /// <summary>
        /// The count is not checked. A sequence without the flag fails because position 1 is then
        /// not a boolean, and a shorter sequence fails on the missing index.
        /// </summary>
        public ExtData(Asn1Sequence seq)
        {
            ExtnID = DerObjectIdentifier.GetInstance(seq[0]);
            Critical = DerBoolean.GetInstance(seq[1]);
            ExtnValue = Asn1OctetString.GetInstance(seq[2]);
        }

        public static ExtData GetInstance(Object o)
        {
            if (o == null)
                return null;
            if (o is ExtData)
                return (ExtData)o;
            return new ExtData(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector(3)
            {
                ExtnID,Critical,ExtnValue
            };
            DerSequence seq = new DerSequence(v);
            return seq;
        }
    }
}
