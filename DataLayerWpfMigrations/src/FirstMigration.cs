namespace DataLayerWpf.Migrations
{
	using CommonLibStandard;
	using System;
	using System.Data.Entity.Migrations;
	using System.Data.Entity.Migrations.Infrastructure;
	using System.Linq;
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.4.4")]
	public  sealed partial class FirstMigration : DbMigration, IMigrationMetadata
	{
		
		public override void Up()
		{
			if (!GlobalConfiguration.DatabaseExists)
			{
				CreateTable(
					"dbo.buyin",
					c => new
						{
							Key = c.String(nullable: false, maxLength:32),
							buyin_amount = c.Single(nullable: false),
							currency_id = c.Int(),
							ante = c.Single(nullable: false),
							sb_amount = c.Single(),
							bb_amount = c.String(maxLength:32),
						})
					.PrimaryKey(t => t.Key);
				
				CreateTable(
						"dbo.players",
						c => new
						{
							Key = c.String(nullable: false, maxLength: 128),
							PlayerName = c.String(maxLength: 4000),
							Site = c.String(maxLength: 4000),
							site_id = c.String(maxLength: 128),
						})
					.PrimaryKey(t => t.Key)
					.Index(t => new { t.PlayerName, t.Site }, name: "UX_Constraint2", unique: true);
				
				CreateTable(
					"dbo.cumulative_stats",
					c => new
						{
							Key = c.String(nullable: false, maxLength:128),
							hands = c.Int(nullable: false),
							buyin = c.String(maxLength:25),
							player_name = c.String(maxLength:128),
							site = c.String(maxLength:128),
							timestamp_str = c.String(maxLength:8),
							currency_id = c.String(maxLength:25),
							big_blind = c.Int(nullable: false),
							small_blind = c.Int(nullable: false),
							vpip = c.Int(nullable: false),
							limp_rate = c.Single(),
							call_rate = c.Single(),
							pfr = c.Int(),
							fold_rate = c.Single(),
							avg_win_preflop = c.Single(),
							autocheck_rate = c.Single(),
							prefold3b_rate = c.Single(),
							prefold_rate = c.Single(),
							cBet = c.Single(nullable: false),
							cAllIn = c.Single(nullable: false),
							foldpfandwinco_rate = c.Single(),
							limpraise_rate = c.Single(),
							cRaise = c.Single(nullable: false),
							cCall = c.Single(nullable: false),
							limp_amt = c.Single(),
							limps = c.Single(),
							limp_adj = c.Single(),
							t3b = c.Single(),
							t3bz = c.Single(),
							t3bail = c.Single(),
							t3bbc = c.Single(),
							cFlopCR = c.Single(),
							cTurnCR = c.Single(),
							cRiverCR = c.Single(),
							cVPSR = c.Single(),
							pfa = c.Int(),
							cFirstAct = c.Int(),
							cFold = c.Single(),
							cCheck = c.Single(nullable: false),
							created_date = c.DateTime(nullable: false),
							PlayerKey = c.String(nullable: false, maxLength: 128),
							collecteddate = c.DateTime(),
						})
					.PrimaryKey(t => t.Key)
					.ForeignKey("dbo.players", t => t.PlayerKey)
					.Index(t => new { t.player_name, t.site, t.timestamp_str }, name: "UX_Constraint", unique: true)
					.Index(t => t.PlayerKey);
				
				CreateTable(
					"dbo.datamigrations",
					c => new
						{
							description = c.String(nullable: false, maxLength:100),
							bulk_import = c.String(maxLength:4000),
						})
					.PrimaryKey(t => t.description);
				
				CreateTable(
					"dbo.handhistories",
					c => new
						{
							Key = c.String(nullable: false, maxLength:128),
							hand_sequence_str = c.String(),
							timestamp_str = c.String(maxLength:8),
							session_id = c.Long(),
							site = c.String(maxLength:128),
							game_id = c.String(maxLength:128),
						})
					.PrimaryKey(t => t.Key)
					.Index(t => new { t.site, t.game_id }, name: "hh_fk", unique: true);
				
				CreateTable(
					"dbo.levels",
					c => new
						{
							Key = c.String(nullable: false, maxLength:32),
							level_number = c.Single(nullable: false),
							small_blind = c.Single(nullable: false),
							big_blind = c.Single(nullable: false),
							ante = c.String(maxLength:32),
						})
					.PrimaryKey(t => t.Key);
				
				CreateTable(
					"dbo.schemaversion",
					c => new
						{
							Key = c.String(nullable: false, maxLength:4000),
							version = c.String(maxLength:4000),
						})
					.PrimaryKey(t => t.Key);
				
				CreateTable(
					"dbo.showdowns",
					c => new
						{
							Key = c.String(nullable: false, maxLength:128),
							player_name = c.String(maxLength:25),
							site = c.String(maxLength:128),
							pocket_cards = c.String(maxLength:10),
							third_pocket = c.String(maxLength:25),
							game_id = c.Long(nullable: false),
							game_type = c.String(maxLength:10),
							chip_position = c.Single(nullable: false),
							initial_chips = c.Single(nullable: false),
							end_round_state = c.Single(nullable: false),
							amount_won = c.Single(nullable: false),
							bet_amount_for_eqr = c.Single(nullable: false),
							contribution = c.Single(nullable: false),
							ratio_contribution_to_win = c.Single(nullable: false),
							chop = c.Single(nullable: false),
							effective_stack = c.Single(nullable: false),
							floatvalue = c.Single(nullable: false),
							situation_cat_id_preflop = c.Single(nullable: false),
							situation_cat_id_flop = c.Single(nullable: false),
							situation_cat_id_turn = c.Single(nullable: false),
							situation_cat_id_river = c.Single(nullable: false),
							float_rqst_preflop = c.Short(nullable: false),
							float_rqst_flop = c.Short(nullable: false),
							float_rqst_turn = c.Short(nullable: false),
							event_sequence_no = c.String(maxLength:8),
							float_plays = c.Single(nullable: false),
							Month = c.Short(nullable: false),
							Day = c.Short(nullable: false),
							collecteddate = c.DateTime(nullable: false),
							dead_count = c.Short(nullable: false),
							timestamp_str = c.String(maxLength:25),
							additional_street = c.Single(nullable: false),
							skip_fold_win = c.Short(),
							PlayerKey = c.String(maxLength: 128),
							saw_flop = c.Short(),
							hand_seq_no2 = c.String(maxLength:64),
							created_date = c.DateTime(),
							rake = c.String(maxLength:32),
							currency_string = c.String(maxLength:32),
							flg_pa = c.String(maxLength:128),
							net = c.Single(),
							regular_chips = c.String(maxLength:512),
							bounty_chips = c.String(maxLength:512),
							seat_str = c.String(maxLength:32),
							Transient = c.Boolean(nullable: false),
						})
					.PrimaryKey(t => t.Key)
					.ForeignKey("dbo.players", t => t.PlayerKey)
					.Index(t => new { t.player_name, t.site, t.game_id }, name: "UX_Constraint", unique: true)
					.Index(t => new { t.PlayerKey, t.game_type }, name: "PlayerIndexKey2")
					.Index(t => new { t.PlayerKey, t.Month }, name: "PlayerMonthlyIndex")
					.Index(t => new { t.PlayerKey, t.Day }, name: "PlayerDailyIndex")
					.Index(t => t.PlayerKey, name: "PlayerIndexKey");
				
				CreateTable(
					"dbo.sites",
					c => new
						{
							Key = c.String(nullable: false, maxLength:8),
							long_name = c.String(maxLength:8),
							short_name = c.String(maxLength:8),
						})
					.PrimaryKey(t => t.Key);
				
			}
		}
	}
}
