/*
 * Checks how ClientGameData turns progress into phases and guide text, which keywords it accepts,
 * and how it tracks turns and stores keywords. Every test starts from a new three-player game
 * built by Game(), so no test sees another test's progress or keywords.
 */
using Base;
using Client;

namespace Tests
{
    public class ClientGameDataTests
    {
        /// <summary>
        /// Sets PlayerCount and the six names before InitPlayerKeyWords, which is the last step
        /// before the game is returned. Names past the third are empty.
        /// </summary>
        private static ClientGameData Game()
        {
            var game = new ClientGameData { PlayerCount = 3, IsStarted = true };
            game.MaxPlayerNames.AddRange(new[] { "AAA", "BBB", "CCC", "", "", "" });
            game.InitPlayerKeyWords();
            return game;
        }

        /// <summary>
        /// With three players, every three moves make one phase. For example, progress 8 gives 8 /
        /// 3 = 2, the third word phase, and 9 gives 3, the charge phase. 12 reaches the revelation
        /// phase.
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(2, 0)]
        [InlineData(3, 1)]
        [InlineData(8, 2)]
        [InlineData(9, 3)]
        [InlineData(11, 3)]
        [InlineData(12, 4)]
        public void Phases_FollowProgressPerPlayer(int progress, int phase)
        {
            ClientGameData game = Game();
            game.Progress = progress;
            // Keeps the mover in step with progress, so the expected name fits. For example,
            // progress 8 gives index 2, "CCC".
            game.MovingPlayerIndex = progress % 3;
            string[] phases = { LD.FirstWordPhase, LD.SecondWordPhase, LD.ThirdWordPhase, LD.ChargePhase, LD.RevelationPhase };
            // Only phases 0 to 3 add the moving player's name; the revelation phase adds nothing.
            string mover = phase < 4 ? " " + string.Format(LD.PlayerMoves, game.MaxPlayerNames[progress % 3]) : "";
            Assert.Equal(phases[phase] + mover, game.GetGuideText());
            Assert.Equal(phase <= 2, game.IsWordPhase());
            Assert.Equal(phase == 3, game.IsChargePhase());
        }

        [Fact]
        public void TechnicalIssue_ReplacesTheGuide()
        {
            ClientGameData game = Game();
            game.TechnicalIssueOccurred = true;
            Assert.Equal(LD.TechnicalIssueOccurred, game.GetGuideText());
        }

        /// <summary>
        /// By these cases, a keyword needs 2 to 32 characters and no space or tab; one character,
        /// 33 characters and null are all rejected.
        /// </summary>
        [Theory]
        [InlineData("ab", true)]
        [InlineData("Leuchtturm", true)]
        [InlineData("abcdefghijklmnopqrstuvwxyz123456", true)]
        [InlineData("abcdefghijklmnopqrstuvwxyz1234567", false)]
        [InlineData("a", false)]
        [InlineData("two words", false)]
        [InlineData("tab\there", false)]
        [InlineData(null, false)]
        public void KeywordRules(string? keyWord, bool valid)
        {
            Assert.Equal(valid, Game().IsValidKeyWord(keyWord));
        }

        [Fact]
        public void MovingPlayer_TakesTurnsAndStoresKeywordsByPhase()
        {
            ClientGameData game = Game();
            Assert.True(game.IsMovingPlayer("AAA"));
            Assert.False(game.IsMovingPlayer("BBB"));
            Assert.True(game.IsGamePlayer("CCC"));
            Assert.False(game.IsGamePlayer("DDD"));
            // MaxPlayerNames holds empty slots, yet an empty name is not taken as the mover.
            Assert.False(game.IsMovingPlayer(""));

            // Progress 5 is the second word phase (5 / 3 = 1), so "Tower" is stored at
            // PlayerKeyWords[1][2]: phase 1, player 2.
            game.Progress = 5;
            game.MovingPlayerIndex = 2;
            game.StoreKeyWord("Tower");
            Assert.Equal("Tower", game.PlayerKeyWords[1][2]);
            // With PlayerCount 3, the turn wraps from index 2 back to 0.
            game.SwitchMovingPlayer();
            Assert.Equal(0, game.MovingPlayerIndex);
            Assert.True(game.IsMovingPlayer("AAA"));
        }
    }
}
