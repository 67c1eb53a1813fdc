using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;

namespace CommonLibStandard
{
    /// <summary>
    /// Site information (PokerStars Full Tilt Party ...)
    /// </summary>
    public class Site : IDbObject, IEquatable<Site>
    {
        /// <summary>
        /// Branded name of the site (PokerStars Party Full Tilt ...)
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Branded name of the site
        /// </summary>
        public string Name { get; set; } // PokerStars, Party, FullTilt

        /// <summary>
        /// Abbreviation of the site
        /// </summary>
        public string Abbreviation { get; set; } // PS, Party, FullTilt

        /// <summary>
        /// No-arg constructor for use by persistent data store
        /// </summary>
        public Site()
        {
        }

        /// <summary>
        /// Create content of a record for a site, using the given value
        /// as key, name and abbreviation
        /// </summary>
        /// <param name="site">
        /// typically PS or PP, or PI
        /// </param>
        public Site(string site)
        {
            // Key, name and abbreviation all receive the same value, for example "PS".
            Abbreviation = site;
            Name = site;
            Key = site;
        }

        public void CopyFrom(IDbObject other)
        {
            // Any other IDbObject is ignored and this site is left unchanged.
            if (other is Site site)
            {
                Key = site.Key;
                Name = site.Name;
                Abbreviation = site.Abbreviation;
            }
        }

        #region IEquatable<Site> Members

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Site);
        }

        public bool Equals(Site s)
        {
            if (s == null)
            {
                return (false);
            }

            //Optimization for a common success case.
            if (Object.ReferenceEquals(this, s))
            {
                return (true);
            }

            // Intsead of throwing ArgumentException, just return false
            if (this.GetType() != s.GetType())
            {
                return (false);
            }

            if (this.Key != s.Key)
            {
                return (false);
            }
            if (this.Name != s.Name)
            {
                return (false);
            }
            if (this.Abbreviation != s.Abbreviation)
            {
                return (false);
            }
            return (true);
        }

        #endregion IEquatable<Site> Members

        public override int GetHashCode()
        {
            string key = Key;

            // Only Key feeds the hash, so sites that are Equal always hash alike. MD5 of the UTF-8
            // bytes gives the same value in every process, unlike string.GetHashCode. A null Key
            // makes GetBytes throw ArgumentNullException.
            return BitConverter.ToInt32(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(key)), 0);
        }

        public static bool operator ==(Site lhs, Site rhs)
        {
            // Check for null on left side.
            if ((object)lhs == null)
            {
                if ((object)rhs == null)
                {
                    // null == null = true.
                    return (true);
                }

                // Only the left side is null.
                return (false);
            }
            // Equals handles case of null on right side.
            return (lhs.Equals(rhs));
        }

        public static bool operator !=(Site lhs, Site rhs)
        {
            // Defined through == so the null handling stays in one place.
            return (!(lhs == rhs));
        }
    }
}
