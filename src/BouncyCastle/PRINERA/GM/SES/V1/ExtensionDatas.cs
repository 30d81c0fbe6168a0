/*
 * Holds an ordered list of ExtData entries and encodes them as a DER sequence in list order. Add
 * appends and returns the same object, so calls can be chained. Get reads by position, and
 * enumeration walks the list directly. Reading converts each incoming element through
 * ExtData.GetInstance and keeps their order.
 */
using Org.BouncyCastle.Asn1;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BouncyCastle.PRINERA.GM.SES.V1
{
    public class ExtensionDatas : Asn1Encodable, IEnumerable<ExtData>, IEnumerable
    {
        public List<ExtData> DataSequece { get; set; }
        public ExtensionDatas()
        {
            DataSequece = new List<ExtData>();
        }
        public ExtensionDatas Add(ExtData o)
        {
            DataSequece.Add(o);
            return this;
        }
        /// <summary>
        /// An index outside 0 to Count-1 throws, as the List indexer does.
        /// </summary>
        public ExtData Get(int index)
        {
            return DataSequece[index];

        }
        /// <summary>
        /// The list is sized to the sequence count, then filled through Add, so it ends with one
        /// entry per element.
        /// </summary>
        public ExtensionDatas(Asn1Sequence seq)
        {
            DataSequece = new List<ExtData>(seq.Count);
            for (int i = 0; i != seq.Count; i++)
            {
                Add(ExtData.GetInstance(seq[i]));
            }
        }

        public static ExtensionDatas GetInstance(Object o)
        {
            if (o == null)
                return null;
            if (o is ExtensionDatas)
                return (ExtensionDatas)o;
            return new ExtensionDatas(Asn1Sequence.GetInstance(o));
        }

        /// <summary>
        /// An empty list encodes as an empty sequence.
        /// </summary>
        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector(DataSequece.Count);
            DataSequece.ForEach(s => v.Add(s));
            return new DerSequence(v);
        }

        /// <summary>
        /// Both enumerators return the underlying list's enumerator, so changing the list during
        /// enumeration throws.
        /// </summary>
        IEnumerator<ExtData> IEnumerable<ExtData>.GetEnumerator()
        {
            return DataSequece.GetEnumerator();
        }

        public IEnumerator GetEnumerator()
        {
            return DataSequece.GetEnumerator();
        }
    }
}
