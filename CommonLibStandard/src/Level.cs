/*
 * Describes a stake level with big blind, small blind, a GB amount and an ante, plus a text
 * Description that can also serve as the Key. The numeric constructor builds the Description as
 * "BB/SB/Ante" but leaves Key null, while the string constructor sets Description and Key but no
 * amounts. Equality compares Key, every amount and the Description exactly, and the hash comes
 * from Key alone.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CommonLibStandard
{
    public class Level : IDbObject, IEquatable<Level>
    {
        public string Key { get; set; }
        public float BB { get; set; }
        public float SB { get; set; }
        public float GB { get; set; }
        public float Ante { get; set; }

        public string Description { get; set; }

        public Level()
        {
        }

        /// <summary>
        /// Key stays null here, so GetHashCode returns 0 for such a level. The description is built
        /// with current-culture float formatting. For example, Level(100, 50, 10) gives
        /// "100/50/10".
        /// </summary>
        public Level(float bb, float sb, float ante)
        {
            this.BB = bb;
            this.SB = sb;
            this.Ante = ante;
            this.Description = string.Format("{0}/{1}/{2}", this.BB, this.SB, this.Ante);
        }

        /// <summary>
        /// Only the text is stored, and every amount stays 0. For example, Level("10/5/1") has Key
        /// "10/5/1" and BB of 0.
        /// </summary>
        public Level(string description)
        {
            this.Description = description;
            this.Key = description;
        }

        /// <summary>
        /// Built from the numeric fields on each call, and GB is left out. Because of this, a level
        /// made from a description string prints as "0/0/0".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}/{1}/{2}", this.BB, this.SB, this.Ante);
        }

        /// <summary>
        /// Copies every field, Key included, so the target becomes equal to the source. Objects
        /// that are not Level are ignored.
        /// </summary>
        public void CopyFrom(IDbObject other)
        {
            Level t = other as Level;
            if(t != null)
            {
                this.Key = t.Key;
                this.BB = t.BB;
                this.SB = t.SB;
                this.GB = t.GB;
                this.Ante = t.Ante;
                this.Description = t.Description;
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Level);
        }

        public bool Equals(Level s)
        {
            // If parameter is null, return false.
            if (object.ReferenceEquals(s, null))
            {
                return false;
            }

            // Optimization for a common success case.
            if (object.ReferenceEquals(this, s))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (this.GetType() != s.GetType())
            {
                return false;
            }

            if(this.Key != s.Key)
            {
                return false;
            }

            // Float amounts are compared with exact equality, so even a rounding difference makes
            // two levels unequal.
            if (this.BB != s.BB)
            {
                return false;
            }

            if (this.SB != s.SB)
            {
                return false;
            }

            if (this.GB != s.GB)
            {
                return false;
            }

            if (this.Ante != s.Ante)
            {
                return false;
            }

            if (this.Description != s.Description)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null Key hashes to 0. Otherwise the hash is the first four bytes of the MD5 of the Key
        /// text.
        /// </summary>
        public override int GetHashCode()
        {
            string key = Key;
            if (key == null)
                return 0;

            using var md5 = MD5.Create();

            return BitConverter.ToInt32(md5.ComputeHash(Encoding.UTF8.GetBytes(key)), 0);
        }

        public static bool operator ==(Level lhs, Level rhs)
        {
            // Check for null on left side.
            if (object.ReferenceEquals(lhs, null))
            {
                // null == null = true.
                if (object.ReferenceEquals(rhs, null))
                    return true;

                // Only the left side is null.
                else
                    return false;
            }

            // The left side is non-null at this point. Equals returns false when the right side is
            // null.
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Level lhs, Level rhs)
        {
            return !(lhs == rhs);
        }
    }
}
