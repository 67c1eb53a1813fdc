namespace PokerEvalStandard
{
    public partial class LookupTables
    {
    }
}
