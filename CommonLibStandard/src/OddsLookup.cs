/*
 * Holds four double values for two players under a string key, and CopyFrom fills them from
 * another lookup.
 */
namespace CommonLibStandard
{
    // Supports odds and equity calculations
    public partial class OddsLookup : IDbObject
    {
        public string Key { get; set; }
        public double ex_wp_p1 { get; set; }
        public double ex_eq_p1 { get; set; }
        public double ex_wp_p2 { get; set; }
        public double ex_eq_p2 { get; set; }

        public void CopyFrom(IDbObject other)
        {
            // Does nothing when other is not an OddsLookup, and the Key is never copied.
            if (other is OddsLookup o)
            {
                ex_wp_p1 = o.ex_wp_p1;
                ex_eq_p1 = o.ex_eq_p1;
                ex_wp_p2 = o.ex_wp_p2;
                ex_eq_p2 = o.ex_eq_p2;
            }
        }
    }
}
