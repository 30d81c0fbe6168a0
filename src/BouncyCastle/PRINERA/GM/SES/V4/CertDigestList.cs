/*
 * Holds an ordered list of CertDigestObj entries and converts it to and from an ASN.1 sequence. The
 * sequence constructor turns each element into an entry through CertDigestObj.GetInstance, and
 * ToAsn1Object writes the entries back in list order. The typed and untyped enumerators both walk
 * the same list. Equality and hash codes come from the DER encoding, so two lists are equal only
 * when their entries and their order match.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;

namespace BouncyCastle.PRINERA.GM.SES.V4
{
    /// <summary>
    /// 身份类别和身份特征数据填充电子印章数据文件时，
    /// 需将印章制作者的基本信息采集器生成的印章制作者证书文件中的证书对象作为身份特征数据的值进行摘要哈希计算
    /// 并将计算所得Hash值作为对象。
    /// </summary>
    public class CertDigestList : Asn1Encodable, IEnumerable<CertDigestObj>
    {
        private List<CertDigestObj> DataSequence;
        public CertDigestList()
        {
            DataSequence = new List<CertDigestObj>();
        }
        public CertDigestList(Asn1Sequence seq)
        {
            this.DataSequence = new List<CertDigestObj>();
            // Element order is kept, so seq[0] becomes Get(0), and an empty sequence gives an
            // empty list.
            for (int i = 0; i != seq.Count; i++)
            {
                Add(CertDigestObj.GetInstance(seq[i]));
            }
        }


        /// <summary>
        /// Returns an existing list unchanged and null for null; any other input goes through
        /// Asn1Sequence.GetInstance.
        /// </summary>
        public static CertDigestList GetInstance(object obj)
        {
            if (obj is CertDigestList)
            {
                return (CertDigestList)obj;
            }
            if (obj != null)
            {
                return new CertDigestList(Asn1Sequence.GetInstance(obj));
            }

            return null;
        }

        /// <summary>
        /// Array order becomes list order, and a null array throws in the foreach.
        /// </summary>
        public CertDigestList(CertDigestObj[] arr) : this()
        {
            foreach (CertDigestObj temp in arr)
            {
                DataSequence.Add(temp);
            }
        }

        /// <summary>
        /// Returns this so calls can be chained; for example, new CertDigestList().Add(a).Add(b)
        /// encodes a and then b.
        /// </summary>
        public CertDigestList Add(CertDigestObj obj)
        {
            DataSequence.Add(obj);
            return this;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for any index outside 0 to the entry count minus one.
        /// </summary>
        public CertDigestObj Get(int index)
        {
            return DataSequence[index];
        }

        public IEnumerator<CertDigestObj> GetEnumerator()
        {
            return DataSequence.GetEnumerator();
        }

        /// <summary>
        /// The vector is sized to the entry count, and an empty list encodes as an empty DER
        /// sequence.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector vector = new Asn1EncodableVector(DataSequence.Count);
            foreach (CertDigestObj c in DataSequence)
            {
                vector.Add(c);
            }
            var seq = new DerSequence(vector);
            return seq;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return DataSequence.GetEnumerator();
        }
    }
}
