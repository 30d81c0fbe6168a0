/*
 * Tells the format version of a seal or signature record only from how many top-level elements its
 * ASN.1 sequence has, and returns that version together with the sequence.
 */
using Org.BouncyCastle.Asn1;
using System;

namespace BouncyCastle.PRINERA.GM.SES.Parse
{
    //根据印章数据格式的标识来分析出对应的印章版本
    //方便后期单独使用相关方法如判定印章字段，获取印章ID等方法
    public class VersionParser
	{
        public static SESVersionHolder ParseSES_SealVersion(object o)
		{
            Asn1Sequence seq = Asn1Sequence.GetInstance(o);
			SESVersion version;
			// A seal with 4 elements maps to V4 and one with 2 elements maps to V1; a 3-element
			// seal throws.
			if (seq.Count == 4)
			{
				version = SESVersion.V4;
			}
			else if (seq.Count == 2)
			{
                version = SESVersion.V1;
            }
			else
			{
				throw new ArgumentException("未知的数据结构，无法匹配任何已知版本电子印章。");
			}
			return new SESVersionHolder(version,seq);

        }
        public static SESVersionHolder ParseSES_SignatureVersion(object o)
        {
            Asn1Sequence seq = Asn1Sequence.GetInstance(o);
            SESVersion version;
            // A signature with 4 or 5 elements maps to V4, and one with 2 maps to V1; one with 3
            // or 6 elements throws.
            if (seq.Count >= 4 && seq.Count <= 5)
            {
                version = SESVersion.V4;
            }
            else if (seq.Count == 2)
            {
                version = SESVersion.V1;
            }
            else
            {
                throw new ArgumentException("未知的数据结构，无法匹配任何已知版本电子签章数据。");
            }
            return new SESVersionHolder(version, seq);

        }
    }
}
