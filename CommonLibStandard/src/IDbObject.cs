namespace CommonLibStandard
{
    /// <summary>
    /// A row the repository stores: identified by Key, and updated in place through CopyFrom.
    /// </summary>
    public interface IDbObject
    {
        string Key { get; set; }
        void CopyFrom(IDbObject other);
    }
}
