/*
 * Collects ExtData entries in order and converts between that list and an ASN.1 sequence. Each
 * parsed element becomes an ExtData, and ToAsn1Object writes the entries back in the same order,
 * each as its own three-element sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Utilities;

namespace BouncyCastle.PRINERA.GM.SES.V4
{
    /// <summary>
    /// 印章扩展数据集
    /// </summary>
    public class ExtensionDatas : Asn1Encodable, IEnumerable<ExtData>
	{
        /// <summary>
        /// 扩展数据集
        /// </summary>
        private List<ExtData> DataSequence;

		public ExtensionDatas()
		{
			this.DataSequence = new List<ExtData>();
		}

        /// <summary>
        /// AddRange keeps the array's order, and a null array throws ArgumentNullException.
        /// </summary>
        public ExtensionDatas(ExtData[] arr) : this()
		{
			DataSequence.AddRange(arr);
		}

		public IEnumerator<ExtData> GetEnumerator()
		{
			return DataSequence.GetEnumerator();
		}

		/// <summary>
		/// Unlike Add on the other list types, this returns nothing, so calls cannot be chained.
		/// </summary>
		public void Add(ExtData o)
        {
			DataSequence.Add(o);
		}

		public ExtData Get(int index)
		{
			return DataSequence[index];
		}

        public ExtensionDatas(Asn1Sequence seq)
		{
			DataSequence = new List<ExtData>(seq.Count);
			for (int i = 0; i != seq.Count; ++i)
			{
				Add(ExtData.GetInstance(seq[i]));
			}
		}

		/// <summary>
		/// Returns an existing set unchanged and null for null; other input is parsed element by
		/// element through ExtData.GetInstance.
		/// </summary>
		public static ExtensionDatas GetInstance(object obj)
		{
			if (obj is ExtensionDatas)
			{
				return (ExtensionDatas)obj;
			}
			if (obj != null)
			{
				return new ExtensionDatas(Asn1Sequence.GetInstance(obj));
			}

			return null;
		}

        /// <summary>
        /// An empty list encodes as an empty DER sequence.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
			Asn1EncodableVector v = new Asn1EncodableVector(DataSequence.Count);
			DataSequence.ForEach(s => v.Add(s));
			return new DerSequence(v);
        }

        IEnumerator IEnumerable.GetEnumerator()
		{
			return DataSequence.GetEnumerator();
		}
	}
}
