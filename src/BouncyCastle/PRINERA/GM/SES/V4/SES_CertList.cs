/*
 * Holds one of two certificate list forms, a CertInfoList or a CertDigestList, and writes
 * whichever is set as its DER encoding. When reading, an outside integer passed to GetInstance
 * picks the form: 1 builds the certificate list and 2 builds the digest list. SES_ESPropertyInfo
 * passes its CertListType field for this. Each constructor clears the other property, so only one
 * form is set at a time.
 */
using Org.BouncyCastle.Asn1;
using System;
using System.Runtime.CompilerServices;

namespace BouncyCastle.PRINERA.GM.SES.V4
{
    public class SES_CertList : Asn1Encodable, IAsn1Choice
    {
        public CertInfoList Certs { get; set; }
        public CertDigestList CertDigestList { get; set; }
        public SES_CertList(CertInfoList certs)
        {
            Certs = certs;
            CertDigestList = null;
        }
        public SES_CertList(CertDigestList certDigestList)
        {
            Certs = null;
            CertDigestList = certDigestList;
        }
        /// <summary>
        /// An existing SES_CertList is returned as it is, whatever the type says. Raw bytes are
        /// parsed and sent back through this method with the same type, so bytes with type 2 end in
        /// CertDigestList.GetInstance. Any type other than 1 or 2 throws ArgumentException.
        /// </summary>
        public static SES_CertList GetInstance(DerInteger type, Object obj)
        {
            if (obj == null)
                return null;
            if (obj is SES_CertList)
                return (SES_CertList)obj;
            if (obj is Asn1Encodable)
            {
                int i = type.Value.IntValue;
                if (i == 1)
                    return new SES_CertList(CertInfoList.GetInstance(obj));
                else if (i == 2)
                    return new SES_CertList(CertDigestList.GetInstance(obj));
                else
                    throw new ArgumentException("unknown type in GetInstance(): " + obj.GetType().Name);
            }
            else if (obj is byte[])
            {
                try
                {
                    return SES_CertList.GetInstance(type, Asn1Object.FromByteArray((byte[])obj));
                }
                catch (Exception)
                {
                    throw new ArgumentException("unknown encoding in GetInstance()");
                }
            }
            else
                throw new ArgumentException("unknown encoding in GGetInstance()" + obj.GetType().Name);
        }

        /// <summary>
        /// Returns Certs when it is set, otherwise CertDigestList. ToAsn1Object writes whatever
        /// this returns.
        /// </summary>
        public Asn1Encodable Get()
        {
            if (Certs != null)
                return Certs;
            else
                return CertDigestList;
        }

        public override Asn1Object ToAsn1Object()
        {
            return Get().ToAsn1Object();
        }
    }
}
