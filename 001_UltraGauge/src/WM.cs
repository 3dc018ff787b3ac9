/// <summary>
/// Values are the Win32 message identifiers, so each must match the platform constant exactly; the
/// enum is uint because message ids are unsigned.
/// </summary>
public enum WM : uint
{
	// WM_GETTEXT             0x000D
	// Copies the text that corresponds to a window into a buffer provided by the caller.
	GETTEXT = 0x000D,

	// WM_GETTEXTLENGTH       0x000E
	// Retrieves the length, in characters, of the text of the specified window.
	GETTEXTLENGTH = 0x000E,

	// WM_ERASEBKGND          0x0014
	// The WM_ERASEBKGND message is sent when the window background must be erased (for example, when a window is resized).
	ERASEBKGND = 0x0014,

	// WM_SHOWWINDOW          0x0018
	// Shows or hides the window.
	SHOWWINDOW = 0x0018,

	// WM_WINDOWPOSCHANGING   0x0046
	// Sent to a window whose size, position, or place in the Z order is about to change as a result of a call to the SetWindowPos function or another window-management function.
	WINDOWPOSCHANGING = 0x0046,

	// WM_WINDOWPOSCHANGED    0x0047
	// Sent to a window whose size, position, or place in the Z order has changed as a result of a call to the SetWindowPos function or another window-management function.
	WINDOWPOSCHANGED = 0x0047,

	// WM_NCCALCSIZE          0x0083
	// Calculates the required size of the window rectangle, based on the desired size of the client rectangle.
	NCCALCSIZE = 0x0083,

	// WM_NCPAINT             0x0085
	// The WM_NCPAINT message is sent to a window when its frame must be painted.
	NCPAINT = 0x0085,

	// WM_QUERYUISTATE        0x0129
	// The WM_QUERYUISTATE message is sent by a window to retrieve the UI state for the window.
	QUERYUISTATE = 0x0129,

	// WM_SIZING              0x0214
	// Sent to a window that the user is resizing. By processing this message, an application can monitor the size and position of the drag rectangle and, if needed, change its size or position.
	SIZING = 0x0214
}
