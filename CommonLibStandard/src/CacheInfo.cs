/*
 * Counts cache hits and misses, derives a hit percentage, and sums counts with the plus operator.
 */
namespace CommonLibStandard
{
	public class CacheInfo
	{
		public int CacheHits { get; set; }
		public int CacheMisses { get; set; }
		public float CacheHitPercentage
		{
			get
			{
				int total = CacheHits + CacheMisses;
				float percentage = 0;
				if (total != 0)
				{
					// Casting to float first avoids integer division, so 3 hits and 1 miss give
					// 75.
					percentage = ((float)CacheHits) * 100 / total;
				}
				return percentage;
			}
		}

		public CacheInfo(int cacheHits, int cacheMisses)
		{
			CacheHits = cacheHits;
			CacheMisses = cacheMisses;
		}

		public static CacheInfo operator +(CacheInfo lhs, CacheInfo rhs)
		{
			// Adds into lhs itself and returns it, so the left operand changes.
			lhs.CacheHits += rhs.CacheHits;
			lhs.CacheMisses += rhs.CacheMisses;
			return lhs;
		}
	}
}
