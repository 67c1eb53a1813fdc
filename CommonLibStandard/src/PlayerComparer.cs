/*
 * Compares players by Key alone. A null key hashes to 0; any other key hashes to the first four
 * bytes of its UTF-8 MD5 digest, so equal keys get equal hashes.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace CommonLibStandard
{
    public class PlayerComparer : EqualityComparer<Player>
    {
        public override bool Equals(Player p1, Player p2)
        {
            return p1.Key == p2.Key;
        }

        public override int GetHashCode(Player p)
        {
            string s = p.Key;
            if (s == null)
                return 0;

            using var md5 = MD5.Create();
            return BitConverter.ToInt32(md5.ComputeHash(Encoding.UTF8.GetBytes(s)), 0);
        }
    }
}
