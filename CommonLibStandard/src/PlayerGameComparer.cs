/*
 * Treats PlayerGame values as equal when their Key strings match. Collections using this comparer
 * therefore hold one entry per key.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CommonLibStandard
{
    public class PlayerGameComparer : EqualityComparer<PlayerGame>
    {
        public override bool Equals(PlayerGame s1, PlayerGame s2)
        {
            return s1.Key == s2.Key;
        }

        public override int GetHashCode(PlayerGame s)
        {
            var stringValue = s.Key;
            // The hash is the first four bytes of the MD5 digest of the UTF-8 Key, so equal keys
            // always hash alike.
            return System.BitConverter.ToInt32(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(stringValue)), 0);
        }
    }
}
