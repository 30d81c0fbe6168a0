/*
 * Pairs a detected format version with the parsed sequence it came from, so callers can decode
 * that sequence according to its version.
 */
using Org.BouncyCastle.Asn1;
using System;

namespace BouncyCastle.PRINERA.GM.SES.Parse
{
	public class SESVersionHolder
	{
		public SESVersion Version { get; set; }
		public Asn1Sequence ObjSeq { get; set; }

		public SESVersionHolder(SESVersion version,Asn1Sequence objSeq)
		{
			this.Version = version;
			this.ObjSeq = objSeq;
		}
       
    }
}
