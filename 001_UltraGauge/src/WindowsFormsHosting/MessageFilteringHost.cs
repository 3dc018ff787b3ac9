using System;
using System.Windows.Forms.Integration;

namespace WindowsFormsHosting
{
    /// <summary>
    /// Tells Windows the listed messages were handled so they never reach the hosted Windows Forms
    /// control.
    /// </summary>
    class MessageFilteringHost : WindowsFormsHost
    {
        #region -- constructor --

        public MessageFilteringHost ()
            : base ()
        {

        }

        #endregion -- constructor --

        #region -- event callbacks --

        protected override IntPtr WndProc (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // 13 WM_SETTEXT
            // 14 WM_GETTEXT
            // 20 WM_ERASEBKGND
            // 24 WM_SHOWWINDOW
            // 70 WM_WINDOWPOSCHANGING
            // 71 WM_WINDOWPOSCHANGED
            // 131 WM_NCCALCSIZE
            // 132 WM_NCHITTEST
            // 133 WM_NCPAINT
            // 297 WM_PRINTCLIENT
            // 532 WM_PARENTNOTIFY

            switch (msg)
            {
                case 13:    // WM_SETTEXT
                case 14:     // WM_GETTEXT
                case 20:     // WM_ERASEBKGND
                case 24:     // WM_SHOWWINDOW
                case 70:     // WM_WINDOWPOSCHANGING
                case 71:     // WM_WINDOWPOSCHANGED
                case 131:    // WM_NCCALCSIZE
                case 133:    // WM_NCPAINT
                case 297:    // WM_PRINTCLIENT
                case 532:    // WM_PARENTNOTIFY
                    // Marking the message handled and returning 1 keeps the base host from
                    // processing it. WM_NCHITTEST is listed above but not filtered, so hit testing
                    // still works.
                    handled = true;
                    return new IntPtr (1);
            }

            return base.WndProc (hwnd, msg, wParam, lParam, ref handled);
        }

        #endregion -- event callbacks --
    }
}
