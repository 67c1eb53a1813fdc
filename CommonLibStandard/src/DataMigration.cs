using System.Collections.Generic;

namespace CommonLibStandard
{
    /// <summary>
    /// Represents a data migration to be applied to the database
    /// </summary>
    public partial class DataMigration : IDbObject
    {
        public string Description { get; set; } = string.Empty;

        public DataMigration()
        {
        }

        public DataMigration(string description)
        {
            Description = description;
            // Key mirrors the description, so two migrations with the same description share a
            // key.
            Key = description; // Using description as the key for simplicity
        }

        /// <summary>
        /// Implement IDbObject Key property
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// List of SQL statements to execute for this migration
        /// </summary>
        public List<string> SQL { get; set; }

        public void CopyFrom(IDbObject other)
        {
            if (other is DataMigration m)
            {
                Description = m.Description;
                SQL = m.SQL;
            }
        }
    }
}
