/*
 * Runs an action on a control's UI thread: from another thread, Invoke blocks until the action has
 * finished; on the UI thread the action runs directly.
 */
using System;
using System.Windows.Forms;

namespace Client
{
    public static class ControlChanger
    {
        public static void Change<T>(T control, Action<T> action) where T : Control
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action, control);
            }
            else
            {
                action?.Invoke(control);
            }
        }

        /// <summary>
        /// The same dispatch, for actions that ignore the control.
        /// </summary>
        public static void Change<T>(T control, Action action) where T : Control
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action?.Invoke();
            }
        }
    }
}
