// Stand-in for the MouseKeyHook library (Gma.System.MouseKeyHook), which hooks Windows only.
// It polls the X display the program runs on through libX11 and raises the same events.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Gma.System.MouseKeyHook
{
    public interface IKeyboardMouseEvents : IDisposable
    {
        event KeyEventHandler KeyUp;
        event MouseEventHandler MouseMove;
    }

    public static class Hook
    {
        public static IKeyboardMouseEvents GlobalEvents()
        {
            return new X11Events();
        }
    }

    class X11Events : IKeyboardMouseEvents
    {
        const string X11 = "libX11.so.6";
        [DllImport(X11)] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport(X11)] static extern int XCloseDisplay(IntPtr display);
        [DllImport(X11)] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport(X11)] static extern bool XQueryPointer(IntPtr display, IntPtr window, out IntPtr root, out IntPtr child,
            out int rootX, out int rootY, out int winX, out int winY, out uint mask);
        [DllImport(X11)] static extern int XQueryKeymap(IntPtr display, byte[] keys);
        [DllImport(X11)] static extern IntPtr XKeycodeToKeysym(IntPtr display, uint keycode, int index);

        public event KeyEventHandler KeyUp;
        public event MouseEventHandler MouseMove;

        private readonly IntPtr display = XOpenDisplay(IntPtr.Zero);
        private readonly Timer timer = new Timer { Interval = 10 };
        private byte[] lastKeys = new byte[32];
        private Point lastPointer;

        public X11Events()
        {
            timer.Tick += Poll;
            timer.Start();
        }

        private void Poll(object sender, EventArgs e)
        {
            XQueryPointer(display, XDefaultRootWindow(display), out _, out _, out int x, out int y, out _, out _, out _);
            if (lastPointer != new Point(x, y))
            {
                lastPointer = new Point(x, y);
                MouseMove?.Invoke(this, new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
            }

            byte[] keys = new byte[32];
            XQueryKeymap(display, keys);
            byte[] last = lastKeys;
            lastKeys = keys;
            for (int code = 8; code < 256; code++)
            {
                int bit = 1 << (code % 8);
                if ((last[code / 8] & bit) != 0 && (keys[code / 8] & bit) == 0)
                    KeyUp?.Invoke(this, new KeyEventArgs(ToKeys((long)XKeycodeToKeysym(display, (uint)code, 0))));
            }
        }

        private static Keys ToKeys(long keysym)
        {
            if (keysym == 0xffe3) return Keys.LControlKey;
            if (keysym == 0xffe4) return Keys.RControlKey;
            // Only Control, ASCII letters and digits are mapped; other keys arrive as Keys.None,
            // unlike the library, which reports the real key.
            if (keysym < 0x80 && char.IsLetterOrDigit((char)keysym)) return (Keys)char.ToUpper((char)keysym);
            return Keys.None;
        }

        public void Dispose()
        {
            timer.Dispose();
            XCloseDisplay(display);
        }
    }
}
