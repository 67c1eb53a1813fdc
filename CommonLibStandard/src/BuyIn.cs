using System;
using System.Security.Cryptography;
using System.Text;

namespace CommonLibStandard
{
    /// <summary>
    /// A buy-in record identified by Key. Two buy-ins are equal only when every field matches
    /// exactly, with no tolerance.
    /// </summary>
    public class BuyIn : IDbObject, IEquatable<BuyIn>
    {
        public string Key { get; set; }
        public float? Amount { get; set; }
        public string Type { get; set; } //per dif
        public float? Fee { get; set; }

        public float? Total { get; set; }

        // For non BuyIn uploads (intervention, total, ...)
        public string Description { get; set; }

        public BuyIn() { }

        // ctor for a "total" buy-in
        public BuyIn(float? total, string type)
        {
            Total = total;
            Type = type;

            // string.Format writes a null total as empty text and formats the float in the current
            // culture. For example, total 12.5 with type "USD" gives "12.5 USD" or "12,5 USD".
            Description = string.Format("{0} {1}", total, type);

            // The key repeats the description, so two totals with the same amount and type share a
            // key.
            Key = Description;
        }

        // ctor for a "undescribed or intervention" buy-in
        public BuyIn(string description)
        {
            Description = description;
            Key = description;
        }
        #region overloading ==, !=, equals, GetHashCode() of the object
        /// <summary>
        /// Key is never copied, so the target keeps its identity. An argument that isn't a BuyIn
        /// leaves this object unchanged.
        /// </summary>
        public void CopyFrom(IDbObject other)
        {
            BuyIn o = other as BuyIn;
            if (o != null)
            {
                Amount = o.Amount;
                Type = o.Type;
                Fee = o.Fee;
                Total = o.Total;
                Description = o.Description;
            }
        }

        public override bool Equals(System.Object obj)
        {
            return Equals(obj as BuyIn);
        }

        public bool Equals(BuyIn s)
        {
            // If parameter is null, return false.
            if (Object.ReferenceEquals(s, null))
            {
                return false;
            }

            // Optimization for a common success case.
            if (Object.ReferenceEquals(this, s))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (this.GetType() != s.GetType())
            {
                return false;
            }

            if (Key != s.Key)
            {
                return false;
            }

            // These nullable comparisons are lifted: null equals null, but null and any number
            // differ.
            if (Amount != s.Amount)
            {
                return false;
            }

            if (Type != s.Type)
            {
                return false;
            }

            if (Fee != s.Fee)
            {
                return false;
            }

            if (Total != s.Total)
            {
                return false;
            }

            if (Description != s.Description)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hashing only Key stays consistent with Equals, which already requires equal keys. A null
        /// Key makes GetBytes throw ArgumentNullException.
        /// </summary>
        public override int GetHashCode()
        {
            // BuyIn's can't share a key, dba enforced, so just
            // hash on the key...
            string hashedString = Key;

            using var md5 = MD5.Create();
            byte[] btHash = md5.ComputeHash(Encoding.UTF8.GetBytes(hashedString));

            return BitConverter.ToInt32(btHash, 0);
        }

        public static bool operator ==(BuyIn lhs, BuyIn rhs)
        {
            // Check for null on left side.
            if (Object.ReferenceEquals(lhs, null))
            {
                if (Object.ReferenceEquals(rhs, null))
                {
                    // null == null = true.
                    return true;
                }

                // Only the left side is null.
                return false;
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(BuyIn lhs, BuyIn rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
