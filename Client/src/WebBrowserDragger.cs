/*
 * Makes a form movable by dragging its embedded browser's document. A mouse-down near the top
 * records the cursor's offset inside the form and sets Dragging. Each move while dragging places
 * the form at the cursor minus that offset, clamped to the primary screen's work area. Mouse-up
 * clears the flag and calls OnDragEnds.
 */
namespace Client
{
    public class WebBrowserDragger
    {
        /// <summary>
        /// A press starts a drag only when its vertical offset from the form top is below this;
        /// int.MaxValue lets any press start one.
        /// </summary>
        public static int DragZoneY = int.MaxValue;

        public static void EnableDrag(IDraggableByWebBrowser form)
        {
            form.WebControl.Document.MouseDown += (sender, e) =>
            {
                if (!form.Dragging)
                {
                    // Cursor.Position is in screen coordinates, so subtracting the form's edge
                    // gives the offset inside the form.
                    int dragZoneY = Cursor.Position.Y - form.Top;
                    if (dragZoneY < DragZoneY)
                    {
                        int dragZoneX = Cursor.Position.X - form.Left;
                        form.MouseDragX = dragZoneX;
                        form.MouseDragY = dragZoneY;
                        form.Dragging = true;
                    }
                }
            };
            form.WebControl.Document.MouseMove += (sender, e) =>
            {
                if (form.Dragging)
                {
                    int left = Cursor.Position.X - form.MouseDragX;
                    int top = Cursor.Position.Y - form.MouseDragY;

                    // Keeps the whole form on screen. With a work area 1920 wide and a form 400
                    // wide, maxLeft is 1520, so a computed left of 1700 becomes 1520.
                    Rectangle screen = Screen.PrimaryScreen.WorkingArea;
                    int maxLeft = screen.Right - form.Width;
                    int maxTop = screen.Bottom - form.Height;
                    if (left < screen.Left) left = screen.Left;
                    if (left > maxLeft) left = maxLeft;
                    if (top < screen.Top) top = screen.Top;
                    if (top > maxTop) top = maxTop;

                    form.Location = new Point(left, top);
                }
            };
            form.WebControl.Document.MouseUp += (sender, e) =>
            {
                if (form.Dragging)
                {
                    form.Dragging = false;
                    // Runs only when a drag actually started, not on every mouse-up.
                    form.OnDragEnds();
                }
            };
        }
    }
}
