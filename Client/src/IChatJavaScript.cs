/*
 * Declares two callbacks, one taking an element id and one taking a player name.
 */
namespace Client;

public interface IChatJavaScript {
    void OnButtonClick(string elementId);

    void OnPlayerClicked(string playerName);
}
