/*
 * Keeps an ordered list of octet strings and converts it to and from an ASN.1 sequence of them.
 * Parsing converts each element with Asn1OctetString.GetInstance, ToAsn1Object emits the strings in
 * list order, and both enumerators walk the same list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Utilities;

namespace BouncyCastle.PRINERA.GM.SES.V4
{
    /// <summary>
    /// 印章制作者证书列表
    /// </summary>
    public class CertInfoList : Asn1Encodable, IEnumerable<Asn1OctetString>
	{
		/// <summary>
		/// The reference is readonly: each constructor assigns it once, and after that only its
		/// contents change.
		/// </summary>
		private readonly List<Asn1OctetString> DataSequence;

		public CertInfoList()
		{
			DataSequence = new List<Asn1OctetString>();
		}

		public CertInfoList(Asn1OctetString[] arr) : this()
		{
			foreach (Asn1OctetString temp in arr)
			{
				DataSequence.Add(temp);
			}
		}

        public CertInfoList(Asn1Sequence seq)
		{
			// The list is sized to the element count up front, and order is kept, so seq[i]
			// becomes Get(i).
			DataSequence = new List<Asn1OctetString>(seq.Count);
			for (int i = 0; i < seq.Count; i++)
			{
				Add(Asn1OctetString.GetInstance(seq[i]));
			}
		}


		/// <summary>
		/// Returns an existing list unchanged and null for null; other input is read as a sequence
		/// of octet strings.
		/// </summary>
		public static CertInfoList GetInstance(object obj)
		{
			if (obj is CertInfoList)
			{
				return (CertInfoList)obj;
			}
			if (obj != null)
			{
				return new CertInfoList(Asn1Sequence.GetInstance(obj));
			}

			return null;
		}

		public CertInfoList Add(Asn1OctetString obj)
		{
			DataSequence.Add(obj);
			return this;
		}

		public Asn1OctetString Get(int index)
		{
			return DataSequence[index];
		}

		public IEnumerator<Asn1OctetString> GetEnumerator()
		{
			return DataSequence.GetEnumerator();
		}

		public override Asn1Object ToAsn1Object()
		{
			Asn1EncodableVector vector = new Asn1EncodableVector(DataSequence.Count);
			foreach(Asn1OctetString data in DataSequence)
            {
				vector.Add(data);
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
