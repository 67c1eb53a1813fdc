namespace CommonLibStandard
{
    /// <summary>
    /// Betting round; the value is the index into PlayerGame.PlayerRounds. Blinds are posted in the
    /// pre-flop round, and the mixed-case names are the same rounds.
    /// </summary>
    public enum eGameRound
    {
        PREFLOP = 0,
        FLOP = 1,
        TURN = 2,
        RIVER = 3,
        Blinds = PREFLOP,
        Flop = FLOP,
        Turn = TURN,
        River = RIVER
    }

    /// <summary>
    /// Period a CumulativeStats row covers; the names match the view modes ("Per_Day", ...).
    /// </summary>
    public enum CumulativeStatsType
    {
        Per_Day = 0,
        Per_Month = 1,
        All_Time = 2,
        Database = 3,
        AllTime = All_Time,
        DbStats = Database
    }

    public enum eSuit
    {
        Spade,
        Heart,
        Club,
        Diamond
    }

    /// <summary>
    /// Same values as System.ComponentModel.ListSortDirection.
    /// </summary>
    public enum eListSortDirection
    {
        Ascending = 0,
        Descending = 1
    }

    public enum eGameType
    {
        HU,
        SixMax,
        Hyper6,
        FR9,
        FR,
        RunItThreeTimesHU,
        SixPlusHoldemHyperTurbo
    }
}
