/*
 * Describes one line-matching rule: the patterns to try, the capture group and conversion for each
 * value the line may carry, and the processor delegate that applies a match to the game. Fields a
 * rule does not use stay null, and handlers test for that, as the board handler does with card1 to
 * card5.
 */
using System;
using System.Text.RegularExpressions;

namespace HandHistoryProcessorConfig
{
    /// <summary>
    /// Names a single group mapping by key, group number, column name, index and owning config key;
    /// RegexConfig's own bindings use RegexGroupConfig instead.
    /// </summary>
    public class GroupConfig
    {
        public string Key { get; set; }
        public int GroupNumber { get; set; }
        public string ColumnName { get; set; }
		public int Index { get; set; }
		public string RegexConfigKey { get; set; }
	}

    public class RegexConfig
    {
        #region Regex
        /// <summary>
        /// An array, so one rule can hold more than one pattern for the same kind of line.
        /// </summary>
        public Regex[] Regex { get; set; }
		public RegexGroupConfig<string> SiteKey { get; set; }
        public RegexGroupConfig<long> gameID { get; set; }
        public RegexGroupConfig<string> timestampStart { get; set; }
        public RegexGroupConfig<string> time { get; set; }
        public RegexGroupConfig<string> date { get; set; }
        public RegexGroupConfig<int> buttonSeat { get; set; }
        public RegexGroupConfig<int> tableSize { get; set; }
        public RegexGroupConfig<int> tableId { get; set; }
        public RegexGroupConfig<long> tourneyID { get; set; }
        public RegexGroupConfig<string> gameType { get; set; }
        public RegexGroupConfig<string> buyInType { get; set; }
        public RegexGroupConfig<bool> playChips { get; set; }
        public RegexGroupConfig<string> playerName { get; set; }
        public RegexGroupConfig<string> card1 { get; set; }
        public RegexGroupConfig<string> card2 { get; set; }
        public RegexGroupConfig<string> card3 { get; set; }
        public RegexGroupConfig<string> card4 { get; set; }
        public RegexGroupConfig<string> card5 { get; set; }
        public RegexGroupConfig<int> seat { get; set; }
        public RegexGroupConfig<string> action { get; set; }
        public RegexGroupConfig<string> gameRound { get; set; }
        public RegexGroupConfig<float> amount_sb { get; set; }
        public RegexGroupConfig<float> amount_bb { get; set; }
        public RegexGroupConfig<float> amount_gb { get; set; }
        public RegexGroupConfig<float> amount_buyin { get; set; }
        public RegexGroupConfig<float> amount_fee { get; set; }
        public RegexGroupConfig<float> amount_bounty { get; set; }
        public RegexGroupConfig<float> amount_ante { get; set; }
        public RegexGroupConfig<float> action_amt { get; set; }
        public RegexGroupConfig<float> raise_to_amt { get; set; }
        public RegexGroupConfig<float> amount_bet { get; set; }
        public RegexGroupConfig<float> chip_count { get; set; }
        public RegexGroupConfig<float> player_bounty { get; set; }
        /// <summary>
        /// The nullable type lets these two amounts carry no value, unlike the other float
        /// bindings, where absence can only be shown by leaving the whole binding null.
        /// </summary>
        public RegexGroupConfig<float?> amount_collected { get; set; }
        public RegexGroupConfig<float?> amount_won_or_lost { get; set; }
        public RegexGroupConfig<float> amount_total_pot { get; set; }
        public RegexGroupConfig<float> amount_main_pot { get; set; }
        public RegexGroupConfig<float> amount_side_pot1 { get; set; }
        public RegexGroupConfig<float> amount_side_pot2 { get; set; }
        public RegexGroupConfig<float> amount_side_pot3 { get; set; }        
        public RegexGroupConfig<float> amount_rake { get; set; }  
		public RegexGroupConfig<float> amount_guaranteed { get; set; }  
        public RegexGroupConfig<string> hand { get; set; }
		public RegexGroupConfig<bool> sittingOut { get; set; }
		public RegexGroupConfig<bool> allin { get; set; }
		public RegexGroupConfig<string> pokerGameType { get; set; }

		#endregion Regex
		public RegexGroupConfig<string> gameName { get; set; }  		
		public RegexGroupConfig<string> LevelKey { get; set; }
		public RegexGroupConfig<string> tableName { get; set; }
		public RegexGroupConfig<string> winOrLose { get; set; }
		public RegexGroupConfig<string> whichPot { get; set; }
		

		/// <summary>
		/// Receives the model, the game being built, the match, the pass number and this
		/// RegexConfig, so one static handler can serve several patterns and read each pattern's
		/// group bindings; RegexBoard uses one extractData for all four of its rules.
		/// </summary>
		public Action<PokerShowdown_BusinessLogic_Interface.IModel, CommonLibStandard.Game, Match, int, RegexConfig> processor { get; set; }
	}

    

}
