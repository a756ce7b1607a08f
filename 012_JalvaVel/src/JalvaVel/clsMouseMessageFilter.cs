/*
 * An application-wide message filter that raises a static MouseMove event with the screen cursor
 * position on every mouse-move message.
 */
using System.Windows.Forms;

namespace JalvaVel


{
#region "Mouse Move"

    public class MouseMessageFilter : IMessageFilter
    {
        const int WM_MOUSEMOVE = 0x0200;
        /// <summary>
        /// The empty delegate means raising the event needs no null check.
        /// </summary>
        public static event MouseEventHandler MouseMove = delegate { };
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_MOUSEMOVE)
            {
                var pos = Control.MousePosition;
                MouseMove(null, new MouseEventArgs(MouseButtons.None, 0, pos.X, pos.Y, 0));
            }
            // Returning false lets every message continue to its control unchanged.
            return false;
        }
    }
#endregion
}
