/*
 * Declares one callback taking an element id, named for a button click.
 */
namespace Client;

public interface IGeneralJavaScript {
    void OnButtonClick(string elementId);
}
