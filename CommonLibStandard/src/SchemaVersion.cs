/*
 * A record that pairs a Key string with a Version string, implementing the IDbObject contract.
 */
using System;

namespace CommonLibStandard
{
    public class SchemaVersion : IDbObject
    {
        public string Key { get; set; }

        public string Version { get; set; }

        public void CopyFrom(IDbObject other)
        {
            throw new NotImplementedException();
        }
    }

}
