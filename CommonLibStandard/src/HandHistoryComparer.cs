using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace CommonLibStandard
{
    public class HandHistoryComparer : EqualityComparer<HandHistory>
    {
        public override bool Equals(HandHistory hh1, HandHistory hh2)
        {
            // Equal keys mean equal hands; a null argument throws.
            return hh1.Key == hh2.Key;
        }

        public override int GetHashCode(HandHistory hh)
        {
            string s = hh.Key;
            // A null key gives 0, as HandHistory.GetHashCode; else the first four bytes of the
            // key's MD5 hash.
            if (s == null)
                return 0;

            using var md5 = MD5.Create();
            return BitConverter.ToInt32(md5.ComputeHash(Encoding.UTF8.GetBytes(s)), 0);
        }
    }
}
