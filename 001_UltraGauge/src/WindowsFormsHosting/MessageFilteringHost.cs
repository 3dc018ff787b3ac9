/*
 * Hosts Windows Forms content in WPF while intercepting a fixed set of window messages: each is
 * marked handled and answered with 1 instead of getting the base host's processing, while all
 * other messages pass through unchanged.
 */
using System;
using System.Windows.Forms.Integration;

namespace WindowsFormsHosting
{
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
            // 13 WM_GETTEXT
            // 14 WM_GETTEXTLENGTH
            // 20 WM_ERASEBKGND
            // 24 WM_SHOWWINDOW
            // 70 WM_WINDOWPOSCHANGING
            // 71 WM_WINDOWPOSCHANGED
            // 131 WM_NCCALCSIZE
            // 132 WM_NCHITTEST
            // 133 WM_NCPAINT
            // 297 WM_QUERYUISTATE
            // 532 WM_SIZING

            switch (msg)
            {
                case (int)WM.GETTEXT:
                case (int)WM.GETTEXTLENGTH:
                case (int)WM.ERASEBKGND:
                case (int)WM.SHOWWINDOW:
                case (int)WM.WINDOWPOSCHANGING:
                case (int)WM.WINDOWPOSCHANGED:
                case (int)WM.NCCALCSIZE:
                case (int)WM.NCPAINT:
                case (int)WM.QUERYUISTATE:
                case (int)WM.SIZING:
                    // Setting handled with a non-zero result keeps these ten messages from the
                    // default handling of WindowsFormsHost.
                    handled = true;
                    return new IntPtr (1);
            }

            return base.WndProc (hwnd, msg, wParam, lParam, ref handled);
        }

        #endregion -- event callbacks --
    }
}
