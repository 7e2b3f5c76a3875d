/*
 * Describes a window that the mouse can move. It holds a dragging flag, the cursor offset recorded
 * inside the window when a drag starts, the window's bounds and location, and a hook called when a
 * drag ends. The web-browser variant adds the control whose document supplies the mouse events.
 */
namespace Client
{
    /// <summary>
    /// |------------|
    /// <br/> Drag control
    /// <br/>|------------|
    /// <br/>  ^           ^
    /// <br/>  MouseDragX-Y
    /// </summary>
    public interface IDraggable
    {
        bool Dragging { get; set; }
        int MouseDragX { get; set; }
        int MouseDragY { get; set; }

        int Left { get; set; }
        int Top { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        Point Location { get; set; }

        void OnDragEnds();
    }

    public interface IDraggableByWebBrowser : IDraggable
    {
        WebBrowser WebControl { get; }
    }
}
