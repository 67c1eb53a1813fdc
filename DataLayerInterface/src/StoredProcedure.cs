/*
 * Carries a stored procedure's name and named parameter values for ExecuteStoredProcedure.
 */
using System.Collections.Generic;

namespace DataLayerInterface
{
    public class StoredProcedure
    {
        public string Name { get; set; }
        public Dictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();
    }
}
