/*
 * Runs a line-driven command loop that embeds one window into another as a borderless child,
 * moves, shows or hides it, releases it again, or checks that a window handle still exists. Each
 * line on standard input is split into a verb and arguments, and user32 calls act on the handles
 * it names. Every line gets exactly one reply, either "ok" or "err ...", and no state is kept
 * between commands, so the controller can send them in any order.
 */
using System;
using System.Runtime.InteropServices;

// Tiny dock helper: a child-embedding process controlled over stdin.
//
// Protocol (one command per stdin line, one reply per line):
//   dock  <childHwnd> <parentHwnd> <x> <y> <w> <h>  -> style'd + reparented
//   move  <childHwnd> <x> <y> <w> <h>               -> SetWindowPos
//   show / hide <childHwnd>
//   undock <childHwnd>                              -> reparent back to null
//   alive <hwnd>                                    -> ok 1|0
// Hwnds travel as decimal.

internal static class Dock
{
    const int GWL_STYLE = -16, GWL_EXSTYLE = -20;
    const long WS_CHILD = 0x40000000;
    const long WS_POPUP = 0x80000000;
    const long WS_CAPTION = 0x00C00000;
    const long WS_THICKFRAME = 0x00040000;
    const long WS_MINIMIZEBOX = 0x00020000;
    const long WS_MAXIMIZEBOX = 0x00010000;
    const long WS_SYSMENU = 0x00080000;
    const long WS_CLIPSIBLINGS = 0x04000000;
    const long WS_EX_APPWINDOW = 0x00040000;
    const long WS_EX_TOOLWINDOW = 0x00000080;
    const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002;
    const uint SWP_NOZORDER = 0x0004, SWP_NOACTIVATE = 0x0010,
               SWP_FRAMECHANGED = 0x0020, SWP_SHOWWINDOW = 0x0040;

    [DllImport("user32.dll", SetLastError = true)]
    static extern IntPtr SetParent(IntPtr c, IntPtr p);
    [DllImport("user32.dll")]
    static extern IntPtr GetWindowLongPtrW(IntPtr h, int i);
    [DllImport("user32.dll")]
    static extern IntPtr SetWindowLongPtrW(IntPtr h, int i, IntPtr v);
    [DllImport("user32.dll")]
    static extern bool SetWindowPos(IntPtr h, IntPtr after,
        int x, int y, int w, int hh, uint flags);
    [DllImport("user32.dll")]
    static extern bool ShowWindow(IntPtr h, int cmd);
    [DllImport("user32.dll")]
    static extern bool IsWindow(IntPtr h);
    [DllImport("user32.dll")]
    static extern bool SetProcessDpiAwarenessContext(IntPtr v);

    /// <summary>
    /// Parses a decimal handle string into an IntPtr. Text that is not a number, or a missing
    /// argument, throws, and the loop turns that into an "err" reply.
    /// </summary>
    static IntPtr H(string s) { return new IntPtr(long.Parse(s)); }

    static void Main()
    {
        // Any exception from this call is ignored, so the loop starts even where the call fails.
        try { SetProcessDpiAwarenessContext(new IntPtr(-4)); } catch {}
        string line;
        // ReadLine returns null at end of input, which ends the loop and the process.
        while ((line = Console.ReadLine()) != null)
        {
            // Splitting on single spaces makes doubled spaces produce empty tokens, which fail to
            // parse. An empty line gives p[0] == "", which falls to "err unknown".
            string[] p = line.Trim().Split(' ');
            try
            {
                switch (p[0])
                {
                    case "dock":
                    {
                        IntPtr c = H(p[1]), prt = H(p[2]);
                        int x = int.Parse(p[3]), y = int.Parse(p[4]),
                            w = int.Parse(p[5]), hh = int.Parse(p[6]);
                        // All arguments are parsed and both handles are checked before any style is
                        // touched, so a bad argument or a stale handle changes nothing.
                        if (!IsWindow(c) || !IsWindow(prt)) {
                            Console.WriteLine("err nowindow");
                            break;
                        }
                        long s = GetWindowLongPtrW(c, GWL_STYLE).ToInt64();
                        // For example, 0x00C80000 (caption plus system menu) becomes 0 here, then
                        // 0x44000000 once WS_CHILD and WS_CLIPSIBLINGS are added.
                        s &= ~(WS_CAPTION | WS_THICKFRAME | WS_MINIMIZEBOX |
                               WS_MAXIMIZEBOX | WS_SYSMENU | WS_POPUP);
                        s |= WS_CHILD | WS_CLIPSIBLINGS;
                        SetWindowLongPtrW(c, GWL_STYLE, new IntPtr(s));
                        long ex = GetWindowLongPtrW(c, GWL_EXSTYLE).ToInt64();
                        ex &= ~WS_EX_APPWINDOW;
                        SetWindowLongPtrW(c, GWL_EXSTYLE, new IntPtr(ex));
                        // The style is changed before reparenting, and SWP_FRAMECHANGED below
                        // makes the removed frame take effect as the window is placed and shown at
                        // x, y, w, h.
                        SetParent(c, prt);
                        SetWindowPos(c, IntPtr.Zero, x, y, w, hh,
                            SWP_NOZORDER | SWP_NOACTIVATE | SWP_FRAMECHANGED |
                            SWP_SHOWWINDOW);
                        Console.WriteLine("ok");
                        break;
                    }
                    case "move":
                        // No IsWindow check is made here, and the reply is "ok" whatever
                        // SetWindowPos returns.
                        SetWindowPos(H(p[1]), IntPtr.Zero, int.Parse(p[2]), int.Parse(p[3]),
                            int.Parse(p[4]), int.Parse(p[5]), SWP_NOZORDER | SWP_NOACTIVATE);
                        Console.WriteLine("ok");
                        break;
                    case "show":
                        ShowWindow(H(p[1]), 8);     // SW_SHOWNA
                        Console.WriteLine("ok");
                        break;
                    case "hide":
                        ShowWindow(H(p[1]), 0);     // SW_HIDE
                        Console.WriteLine("ok");
                        break;
                    case "undock":
                    {
                        IntPtr c = H(p[1]);
                        // Hides the window before it is reparented to the desktop and restyled.
                        ShowWindow(c, 0);
                        SetParent(c, IntPtr.Zero);
                        long s = GetWindowLongPtrW(c, GWL_STYLE).ToInt64();
                        // Puts back the caption and frame bits that dock cleared.
                        s &= ~WS_CHILD;
                        s |= WS_CAPTION | WS_SYSMENU |
                             WS_THICKFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX;
                        SetWindowLongPtrW(c, GWL_STYLE, new IntPtr(s));
                        // SWP_FRAMECHANGED makes the restored frame take effect, in place.
                        SetWindowPos(c, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE |
                            SWP_NOZORDER | SWP_NOACTIVATE | SWP_FRAMECHANGED);
                        Console.WriteLine("ok");
                        break;
                    }
                    case "alive":
                        // A dead handle still gets an "ok" reply, with 0 rather than 1.
                        Console.WriteLine(IsWindow(H(p[1])) ? "ok 1" : "ok 0");
                        break;
                    default:
                        Console.WriteLine("err unknown");
                        break;
                }
            }
            catch (Exception e) { Console.WriteLine("err " + e.Message.Replace('\n', ' ')); }
            // Flushes after each reply so the controller reading the pipe sees it at once. The
            // catch above replaces newlines with spaces, which keeps each error to one line.
            Console.Out.Flush();
        }
    }
}
