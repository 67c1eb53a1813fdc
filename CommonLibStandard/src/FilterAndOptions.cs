/*
 * Gathers player, site, stat-period, game, analysis and paging selections along with display flags
 * into one settings object that Clone can copy.
 */
using System;
using System.Collections.Generic;

namespace CommonLibStandard
{
    // Base configuration and filter class
    public class FilterAndOptions : ICloneable
    {
        // Player selection options
        public List<Player> PlayerList { get; set; } = new List<Player>();
        public List<string> SelectedPlayerKeys { get; set; } = new List<string>();
        public string SelectedPlayerKey { get; set; } = string.Empty;

        // Site selection options
        public List<string> PokerRooms { get; set; } = new List<string>();
        public string SelectedSiteKey { get; set; } = string.Empty;

        // Statistics options
        public List<string> CumulativeStatsPeriods { get; set; } = new List<string> { "Per_Day", "Per_Month", "All_Time" };
        /// <summary>
        /// Defaults to All_Time, which is one of the three periods listed in
        /// CumulativeStatsPeriods.
        /// </summary>
        public string SelectedMode { get; set; } = "All_Time";
        public string SelectedGameType { get; set; } = string.Empty;
        public string SelectedBuyInKey { get; set; } = string.Empty;
        public string SelectedLevelKey { get; set; } = string.Empty;

        // Analysis options
        public CumulativeStats SelectedCSRow { get; set; }
        public DateTime? Timestamp { get; set; }
        public bool ShowExcluded { get; set; }
        public bool ShowAllGames { get; set; }
        public bool exclude_more_flop_players_than_showdown { get; set; }
        /// <summary>
        /// Stays null until assigned, unlike the list properties, which start out as empty or
        /// default lists.
        /// </summary>
        public PagingInfo PagingInfo { get; set; }

        // Clone method
        public object Clone()
        {
            // SelectedPlayerKeys and PokerRooms get new lists, so changing a copy's lists leaves
            // the source's lists alone. SelectedCSRow is shared by reference. PlayerList,
            // SelectedPlayerKey, CumulativeStatsPeriods and PagingInfo are not copied, so the copy
            // keeps their defaults.
            return new FilterAndOptions()
            {
                SelectedPlayerKeys = new List<string>(SelectedPlayerKeys),
                PokerRooms = new List<string>(PokerRooms),
                SelectedSiteKey = this.SelectedSiteKey,
                SelectedMode = this.SelectedMode,
                SelectedGameType = this.SelectedGameType,
                SelectedBuyInKey = this.SelectedBuyInKey,
                SelectedLevelKey = this.SelectedLevelKey,
                SelectedCSRow = this.SelectedCSRow,
                Timestamp = this.Timestamp,
                ShowExcluded = this.ShowExcluded,
                ShowAllGames = this.ShowAllGames,
                exclude_more_flop_players_than_showdown = this.exclude_more_flop_players_than_showdown
            };
        }
    }
}
