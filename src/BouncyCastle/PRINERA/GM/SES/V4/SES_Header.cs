/*
 * Holds the seal header: an IA5 Id, an integer Version and an IA5 Vid, read from a three-element
 * sequence and written back as one. The constructor that takes values always sets Id to ESID.
 * ToAsn1Object always writes ESID whatever Id holds, so a header read with another identifier is
 * re-encoded with ESID.
 */
using Org.BouncyCastle.Asn1;
using System;

namespace BouncyCastle.PRINERA.GM.SES.V4
{
    public class SES_Header : Asn1Encodable
    {
        /// <summary>
        /// V4 is version number 4. ESID is the identifier string that ToAsn1Object writes into
        /// every header.
        /// </summary>
        public static readonly DerInteger V4 = new DerInteger(4);
        public static readonly DerIA5String ESID = new DerIA5String("ES");

        public DerIA5String Id { get; set; }
        public DerInteger Version { get; set; }
        public DerIA5String Vid { get; set; }

        public SES_Header() { }
        public SES_Header(DerInteger version, DerIA5String vid)
        {
            this.Id = ESID;
            this.Version = version;
            this.Vid = vid;
        }

        /// <summary>
        /// The count is not checked, so fewer than three elements fails on the missing index.
        /// </summary>
        public SES_Header(Asn1Sequence seq)
        {
            Id = DerIA5String.GetInstance(seq[0]);
            Version = DerInteger.GetInstance(seq[1]);
            Vid = DerIA5String.GetInstance(seq[2]);
        }


        public static SES_Header GetInstance(Object o)
        {
            if (o is SES_Header)
            {
                return (SES_Header)o;
            }
            else if (o != null)
            {
                return new SES_Header(Asn1Sequence.GetInstance(o));
            }
            return null;
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector vector = new Asn1EncodableVector(3);
            vector.Add(ESID);
            vector.Add(Version);
            vector.Add(Vid);
            DerSequence ses = new DerSequence(vector);
            return ses;
        }
    }
}
