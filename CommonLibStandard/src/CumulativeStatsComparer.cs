/*
 * Treats CumulativeStats as equal when their Keys match; the hash is the first four bytes of the
 * Key's UTF-8 MD5 digest, so equal keys hash alike.
 */
using System;
using System.Collections.Generic;

namespace CommonLibStandard
{
	public class CumulativeStatsComparer: EqualityComparer<CumulativeStats>
	{
		public override bool Equals(CumulativeStats cs1, CumulativeStats cs2)
		{
			return cs1.Key == cs2.Key;
		}

		public override int GetHashCode(CumulativeStats cs)
		{
			var key = cs.Key;
			return BitConverter.ToInt32(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(key)), 0);
		}
	}
}
