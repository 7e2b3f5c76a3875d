/*
 * Builds and updates a list of player slots in the page. Each slot is a div of three spans holding
 * the turn marker, the name and the score, and later code finds them only by child position. Slots
 * are first appended by InitPlayerSlots, then refilled by index.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Client
{
    public class ElemPlayerList : BaseElem
    {
        public ElemPlayerList(HtmlDocument doc, string id)
            : base(doc, id)
        {
        }

        public void InitPlayerSlots(int maxPlayerCount)
        {
            for (var i = 0; i < maxPlayerCount; i++)
            {
                this.InsertPlayerSlot(i, "", "");
            }
        }

        public void FillPlayerSlot(int slotIndex, string playerName, string score)
        {
            // slotIndex counts the direct children of this element, so it must be below the number
            // of slots. A null name shows as empty, while score is written as given.
            var player = this.elem.Children[slotIndex];
            player.Children[1].InnerText = playerName ?? "";
            player.Children[2].InnerText = score;
        }

        public void UpdatePlayerSlots(int playerCount, List<string> playerNames)
        {
            // i carries over into the second loop. With 4 slots and playerCount 2, slots 0 and 1
            // get names and slots 2 and 3 are blanked. playerNames needs at least playerCount
            // entries.
            var i = 0;
            for (; i < playerCount; i++)
            {
                this.FillPlayerSlot(i, playerNames[i], "");
            }
            for (; i < this.elem.Children.Count; i++)
            {
                this.FillPlayerSlot(i, "", "");
            }
        }

        public void SetMovingPlayerMarker(int slotIndex)
        {
            // Only the matching slot gets the marker and every other slot is cleared, so an index
            // outside the slots, such as -1, clears them all.
            for (var i = 0; i < this.elem.Children.Count; i++)
            {
                if (slotIndex == i)
                {
                    this.elem.Children[i].Children[0].InnerText = "▶";
                }
                else
                {
                    this.elem.Children[i].Children[0].InnerText = "";
                }
            }
        }

        public void InsertPlayerSlot(int playerIndex, string playerName, string score)
        {
            var playerSlot = Doc.CreateElement("div");
            // The WebBrowser DOM takes className rather than class as the attribute name for the
            // CSS class.
            playerSlot.SetAttribute("className", "playerSlot border1");

            var hasTurn = Doc.CreateElement("span");
            hasTurn.SetAttribute("id", $"idHasTurn{playerIndex}");
            playerSlot.AppendChild(hasTurn);

            var name = Doc.CreateElement("span");
            name.SetAttribute("id", $"idPlayerName{playerIndex}");
            name.SetAttribute("className", "playerName enabled_1");
            name.InnerText = playerName ?? "";
            playerSlot.AppendChild(name);

            var scoreText = Doc.CreateElement("span");
            scoreText.InnerText = score;
            playerSlot.AppendChild(scoreText);

            // Appends at the end, so calling InitPlayerSlots again adds further slots with
            // repeated ids instead of replacing the existing ones.
            this.elem.AppendChild(playerSlot);
        }
    }
}
