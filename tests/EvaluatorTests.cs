using PokerEvalStandard;
using Xunit;

namespace PokerShowdown.Tests
{
    public class EvaluatorTests
    {
        private static PlayerOdds[] Odds(string cards, int players)
        {
            var result = new PlayerOdds[players];
            for (int i = 0; i < players; i++) result[i] = new PlayerOdds();
            new PokerEvalStandard.PokerEvalStandard().CalculatePlayerOdds(cards, cards.Split(' ').Length, result);
            return result;
        }

        [Fact]
        public void BoardRulesDecideTheRiver()
        {
            // The board plays for both: a tie splits the pot and nobody wins outright.
            var tie = Odds("2h 3d 2c 3s -- Ah Kh Qd Jc Ts", 2);
            Assert.Equal(50, tie[0].expected_equity);
            Assert.Equal(0, tie[0].expected_win_percentage);
            Assert.Equal(1UL, tie[0].boards_evaluated);

            // The wheel (A-2-3-4-5) beats trips.
            var wheel = Odds("Ah 2d Kc Ks -- 3h 4d 5c Kd 9s", 2);
            Assert.Equal(100, wheel[0].expected_win_percentage);

            // A flush beats a straight.
            var flush = Odds("Ah 2h 9c Tc -- Kh 7h 3h Jd 8s", 2);
            Assert.Equal(100, flush[0].expected_equity);
        }

        [Fact]
        public void ThreeWayTurnEnumeratesEveryRiver()
        {
            var odds = Odds("Ah Ad Kh Kd Qh Qd -- 2c 7s 9c Jd", 3);
            Assert.Equal(42UL, odds[0].boards_evaluated);
            // Kings need one of two kings, queens one of two queens; aces win the other 38 rivers.
            Assert.Equal(38 * 100f / 42, odds[0].expected_win_percentage);
            Assert.Equal(2 * 100f / 42, odds[1].expected_equity);
            Assert.Equal(100f, odds[0].expected_equity + odds[1].expected_equity + odds[2].expected_equity, 3);
        }
    }
}
