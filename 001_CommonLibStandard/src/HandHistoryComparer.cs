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
            // Hashes the key with MD5 and uses its first four bytes; a new MD5 instance is created
            // per call.
            return BitConverter.ToInt32(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s)), 0);
        }
    }
}
