/*
 * Tracks one round of the game from this client's view. Progress divided by PlayerCount selects
 * the phase: three word phases, then a charge phase, then the revelation. The moving player's slot
 * rotates through MaxPlayerNames, and key words are stored per phase and player. Guide texts and
 * the player checks are derived from these fields. PlayerCount must be set and nonzero before any
 * phase-based method runs.
 */
using System.Text;
using Base;
namespace Client {
    public class ClientGameData {
        public bool IsStarted;
        public int PlayerCount;
        /// <summary>
        /// Indexed as [phase][player]. InitPlayerKeyWords builds three rows, one per word phase,
        /// each with PlayerCount empty entries.
        /// </summary>
        public List<List<string>> PlayerKeyWords = new List<List<string>>();
        public int MovingPlayerIndex;
        public int Progress;
        /// <summary>
        /// Only the value 1 counts as imposter in IsImposter; any other byte reads as false.
        /// </summary>
        public byte IsThisClientTheImposter;
        public string SearchWord;
        public List<string> MaxPlayerNames = new List<string>();
        public byte EndResult;
        public int Payoff;
        public bool TechnicalIssueOccurred;
        public bool IsImposter { get { return IsThisClientTheImposter == 1; } }
        public ClientGameData() {
            Reset();
        }
        /// <summary>
        /// The lists are cleared in place rather than replaced, so any other holder of these list
        /// references sees them emptied.
        /// </summary>
        public void Reset() {
            IsStarted = false;
            PlayerCount = 0;
            MovingPlayerIndex = 0;
            Progress = 0;
            IsThisClientTheImposter = 0;
            SearchWord = "";
            PlayerKeyWords.Clear();
            MaxPlayerNames.Clear();
            EndResult = 0;
            Payoff = 0;
            TechnicalIssueOccurred = false;
        }
        /// <summary>
        /// Must run after PlayerCount is set; with PlayerCount 4 it yields three lists of four
        /// empty strings each.
        /// </summary>
        public void InitPlayerKeyWords() {
            PlayerKeyWords.Clear();
            for (int index = 0; index < 3; index++) {
                List<string> keyWords = new List<string>();
                for (int playerIndex = 0; playerIndex < PlayerCount; playerIndex++) {
                    keyWords.Add("");
                }
                PlayerKeyWords.Add(keyWords);
            }
        }
        public string GetGuideText() {
            StringBuilder text = new StringBuilder();
            if (TechnicalIssueOccurred) {
                text.Append(LD.TechnicalIssueOccurred);
            } else {
                int phaseIndex = GetPhaseIndex();
                text.Append(GetPhaseText(phaseIndex));
                // Phase 4 and above get no moving-player text. Phase 4 is the revelation, and
                // higher phases produce an empty phase text.
                if (phaseIndex < 4) {
                    text.Append(" ");
                    text.Append(GetMovingPlayerText());
                }
            }
            return text.ToString();
        }
        /// <summary>
        /// Integer division maps Progress to a phase: with PlayerCount 4, Progress 9 gives phase 2
        /// and Progress 12 gives phase 3. A PlayerCount of zero makes the division throw.
        /// </summary>
        int GetPhaseIndex() {
            return Progress / PlayerCount;
        }
        string GetPhaseText(int phaseIndex) {
            if (phaseIndex == 0) {
                return LD.FirstWordPhase;
            } else if (phaseIndex == 1) {
                return LD.SecondWordPhase;
            } else if (phaseIndex == 2) {
                return LD.ThirdWordPhase;
            } else if (phaseIndex == 3) {
                return LD.ChargePhase;
            } else if (phaseIndex == 4) {
                return LD.RevelationPhase;
            }
            return "";
        }
        string GetMovingPlayerText() {
            // Indexes without a bounds check, so MovingPlayerIndex must be below
            // MaxPlayerNames.Count here.
            string playerName = MaxPlayerNames[MovingPlayerIndex];
            return string.Format(LD.PlayerMoves, playerName);
        }

        public bool IsWordPhase() {
            // Phases 0 to 2 are the three word phases that PlayerKeyWords has rows for.
            return Progress / PlayerCount <= 2;
        }
        public bool IsChargePhase() {
            return Progress / PlayerCount == 3;
        }
        public bool IsGamePlayer(string userName) {
            if (!BaseDataBase.IsUserNameValid(userName))
                return false;
            if (MaxPlayerNames == null)
                return false;
            return MaxPlayerNames.Contains(userName);
        }
        public bool IsMovingPlayer(string userName) {
            if (!BaseDataBase.IsUserNameValid(userName))
                return false;
            if (MaxPlayerNames == null)
                return false;
            if (MaxPlayerNames.Count <= MovingPlayerIndex)
                return false;
            return MaxPlayerNames[MovingPlayerIndex] == userName;
        }

        public bool IsValidKeyWord(string keyWord) {
            if (keyWord == null)
                return false;
            if (keyWord.Length < 2)
                return false;
            if (keyWord.Length > 32)
                return false;
            // Accepts 2 to 32 characters with no whitespace anywhere: "ab" passes, while "a b" and
            // "x" fail.
            return keyWord.All(c => !char.IsWhiteSpace(c));
        }
        public void StoreKeyWord(string keyWord) {
            int phaseIndex = GetPhaseIndex();
            // Valid only during a word phase. In phase 3 or later the row index passes the three
            // rows built by InitPlayerKeyWords and the access throws.
            PlayerKeyWords[phaseIndex][MovingPlayerIndex] = keyWord;
        }
        public void SwitchMovingPlayer() {
            // Wraps around: with PlayerCount 4, index 3 becomes 0. Progress is not changed here.
            MovingPlayerIndex = (MovingPlayerIndex + 1) % PlayerCount;
        }

    }
}
