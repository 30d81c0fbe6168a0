/*
 * Holds seal properties: type, name, a certificate list with its type selector, the creation time
 * and the validity window. Reading takes a seven-element sequence. The selector at position 2 is
 * read first and passed to SES_CertList.GetInstance, which parses position 3 as certificate
 * entries (1) or digests (2). Writing emits the same seven values in the same order. Nothing here
 * ties CertListType to the form actually held in CertList, so callers must keep them matching.
 */
using Org.BouncyCastle.Asn1;
using System;
using System.Runtime.CompilerServices;

namespace BouncyCastle.PRINERA.GM.SES.V4
{
    public class SES_ESPropertyInfo : Asn1Encodable
    {
        /// <summary>
        /// These are the selector values for CertListType, 1 and 2, the same numbers
        /// SES_CertList.GetInstance branches on.
        /// </summary>
        public static readonly DerInteger CERLISTTYPTE = new DerInteger(1);
        public static readonly DerInteger CertDigestListType = new DerInteger(2);

        public DerInteger Type { get; set; }
        public DerUtf8String Name { get; set; }
        public DerInteger CertListType { get; set; }
        public SES_CertList CertList { get; set; }
        public DerGeneralizedTime CreateDate { get; set; }
        public DerGeneralizedTime ValidStart { get; set; }
        public DerGeneralizedTime ValidEnd { get; set; }
        public SES_ESPropertyInfo() { }

        public SES_ESPropertyInfo(DerInteger type, DerUtf8String name, DerInteger certListType, SES_CertList certList, DerGeneralizedTime createDate, DerGeneralizedTime validStart, DerGeneralizedTime validEnd)
        {
            Type = type;
            Name = name;
            CertListType = certListType;
            CertList = certList;
            CreateDate = createDate;
            ValidStart = validStart;
            ValidEnd = validEnd;
        }

        /// <summary>
        /// CertListType must be assigned before CertList is parsed, because it chooses the branch.
        /// For example, seq[2] = 2 sends seq[3] through CertDigestList.GetInstance. The count is
        /// not checked, so fewer than seven elements fails on the missing index.
        /// </summary>
        public SES_ESPropertyInfo(Asn1Sequence seq)
        {
            Type = DerInteger.GetInstance(seq[0]);
            Name = DerUtf8String.GetInstance(seq[1]);
            CertListType = DerInteger.GetInstance(seq[2]);
            CertList = SES_CertList.GetInstance(CertListType,seq[3]);
            CreateDate = DerGeneralizedTime.GetInstance(seq[4]);
            ValidStart = DerGeneralizedTime.GetInstance(seq[5]);
            ValidEnd = DerGeneralizedTime.GetInstance(seq[6]);
        }

        public static SES_ESPropertyInfo GetInstance(Object o)
        {
            if (o == null)
                return null;
            if (o is SES_ESPropertyInfo)
                return (SES_ESPropertyInfo)o;
            return new SES_ESPropertyInfo(Asn1Sequence.GetInstance(o));
        }

        /// <summary>
        /// Writes the fields in the order the sequence constructor reads them. CertList encodes as
        /// the chosen list alone, with no selector of its own, so a reader needs CertListType to
        /// interpret it.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector(7);
            v.Add(Type);
            v.Add(Name);
            v.Add(CertListType);
            v.Add(CertList);
            v.Add(CreateDate);
            v.Add(ValidStart);
            v.Add(ValidEnd);
            DerSequence seq = new DerSequence(v);
            return seq;
        }
    }
}
