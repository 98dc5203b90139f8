/*
 * Win32 constants and user32 imports for hosting a native child window. The window style flags,
 * message identifiers, SetWindowPos flags and virtual key codes are the standard Windows values.
 * CreateWindowEx and DestroyWindow are declared for creating and tearing down a native window. The
 * pvParam argument is marshalled as AsAny, so any blittable object or null can be passed as the
 * creation parameter.
 */
namespace ZalveZa
{
    using System;
    using System.Collections.Concurrent;
    using System.Windows;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Windows.Interop;


    public class BHReplayerAdapter
    {
        //
        // Window styles
        //
        internal const int WS_CHILD = 0x40000000;
        /// <summary>
        /// The unchecked cast keeps the 32-bit flag pattern as an int, so the flags can be
        /// OR-combined into the style argument.
        /// </summary>
        internal const int WS_VISIBLE = unchecked((int)0x10000000);
        internal const int WS_VSCROLL = unchecked((int)0x00200000);
        internal const int WS_BORDER = unchecked((int)0x00800000);
        internal const int WS_CLIPCHILDREN = unchecked((int)0x02000000);


        //
        // message constants
        //
        internal const int WM_SIZE = 0x0005;
        internal const int WM_COMMAND = 0x0111;
        internal const int WM_KEYDOWN = 0x0100;
        internal const int WM_LBUTTONDOWN = 0x0201;
        internal const int WM_LBUTTONUP = 0x0202;
        internal const int WM_PAINT = 0x000F;
        internal const int WM_ERASEBKGND = 0x0014;
        /// <summary>
        /// The SWP_ values are SetWindowPos flags and are declared as UInt32 to match that
        /// function's flags parameter.
        /// </summary>
        internal const UInt32 SWP_NOMOVE = 0x0002;
        internal const UInt32 SWP_NOZORDER = 0x0004;
        internal const UInt32 SWP_NOACTIVATE = 0x0010;
        internal const UInt32 SWP_SHOWWINDOW = 0x0040;
        internal const UInt32 SWP_NOOWNERZORDER = 0x0200;
        /// <summary>
        /// Virtual-key codes, as they appear in the wParam of WM_KEYDOWN.
        /// </summary>
        internal const int VK_TAB = 0x09;
        internal const int VK_SHIFT = 0x0010;
        internal const int VK_UP = 0x0026;
        internal const int VK_DOWN = 0x0028;

        /// <summary>
        /// This value is above WM_APP (0x8000), in the range for private application messages, so
        /// it cannot clash with system messages.
        /// </summary>
        internal const int WM_GRAPH_EVENT = 0x8001;


        #region DLL-Import
        /// <summary>
        /// CharSet.Auto selects the Unicode entry point on current Windows. The call returns
        /// IntPtr.Zero if the window cannot be created.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr CreateWindowEx(
                        int exStyle,
                        string className,
                        string windowName,
                        int style,
                        int x,
                        int y,
                        int width,
                        int height,
                        IntPtr hwndParent,
                        IntPtr hMenu,
                        IntPtr hInstance,
                        [MarshalAs(UnmanagedType.AsAny)] object pvParam);

        /// <summary>
        /// Returns false if the handle cannot be destroyed, for example when it is invalid.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern bool DestroyWindow(IntPtr hwnd);
        #endregion
    }
}
