/*
 * Models one extension entry as an ASN.1 object. It can be built from its fields or from a parsed
 * sequence, and it is written back as a three-element DER sequence. Equality and hashing both work
 * on the DER encoding.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Utilities;

namespace BouncyCastle.PRINERA.GM.SES.V4
{
    /// <summary>
    /// 扩展数据集中的扩展数据信息
    /// 包含扩展项标识、是否关键项及扩展项的值。
    /// 同X509V3扩展项
    /// </summary>
    public class ExtData : Asn1Encodable
	{
        /// <summary>
        /// 扩展项标识
        /// </summary>
        public DerObjectIdentifier ExtnID { get; set; }
        /// <summary>
        /// 是否关键项
        /// </summary>
        public DerBoolean Critical { get; set; } = DerBoolean.False;

        /// <summary>
        /// 扩展项的值
        /// </summary>
        public Asn1OctetString ExtnValue { get; set; }

		public ExtData()
		{
		}
        /// <summary>
        /// 
        /// </summary>
        /// <param name="extID">扩展项标识</param>
        /// <param name="critical">是否关键项</param>
        /// <param name="extValue">扩展项的值</param>
        public ExtData(DerObjectIdentifier extID, DerBoolean critical, DerOctetString extValue)
		{
			this.ExtnID = extID;
			this.Critical = critical;
			this.ExtnValue = extValue;
		}

		/// <summary>
		/// Reads positions 0, 1 and 2 in that order, so the critical flag must be present in the
		/// input. A sequence with fewer than three elements throws on indexing, and extra elements
		/// are ignored.
		/// </summary>
		public ExtData(Asn1Sequence seq)
		{
			this.ExtnID = DerObjectIdentifier.GetInstance(seq[0]);
			this.Critical = DerBoolean.GetInstance(seq[1]);
			this.ExtnValue = Asn1OctetString.GetInstance(seq[2]);
		}

		/// <summary>
		/// Returns an ExtData unchanged and null for null; anything else goes through
		/// Asn1Sequence.GetInstance and then the sequence constructor.
		/// </summary>
		public static ExtData GetInstance(object o)
		{
			if (o is ExtData)
			{
				return (ExtData)o;
			}
			if (o != null)
			{
				return new ExtData(Asn1Sequence.GetInstance(o));
			}

			return null;
		}

		/// <summary>
		/// Writes the fields in the order the sequence constructor reads them, so an encoded entry
		/// parses back field for field.
		/// </summary>
		public override Asn1Object ToAsn1Object()
		{
			Asn1EncodableVector v = new Asn1EncodableVector(3);
			v.Add(ExtnID);
			v.Add(Critical);
			v.Add(ExtnValue);
			DerSequence extDataSeq = new DerSequence(v);
			return extDataSeq;
		}
	}
}
