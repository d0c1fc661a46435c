using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Rodent.Classes;
using Rodent.Properties;
using Xunit;

namespace Rodent.Tests
{
    // Each test drives the X display with xdotool and ends its tray through Close The Application.
    public class RodentTrayTests
    {
        /// <summary>
        /// Runs the message loop so timers and events fire; returns whether the condition held by
        /// the timeout.
        /// </summary>
        static bool Pump(Func<bool> until, int milliseconds = 3000)
        {
            var clock = Stopwatch.StartNew();
            while (!until() && clock.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return until();
        }

        static void XDo(string args)
        {
            Process.Start("xdotool", args).WaitForExit();
            // Gives the 10 ms poll time to see the change before the next step.
            Pump(() => false, 100);
        }

        static void Release(string key)
        {
            // Two calls with a pump between let the poll see the key held before released.
            XDo("keydown " + key);
            XDo("keyup " + key);
        }

        static void Close(RodentTray tray)
        {
            // Index 2 is the close item; index 1 is the separator.
            tray.RodentIcon.ContextMenu.MenuItems[2].PerformClick();
        }

        [Fact]
        public void StartShowsTheIconWithItsMenu()
        {
            var tray = new RodentTray();
            try
            {
                Assert.True(tray.RodentIcon.Visible);
                Assert.NotNull(tray.RodentIcon.Icon);
                Assert.Equal(new[] { "Rodent Release 1.0", "-", "Close The Application" },
                    tray.RodentIcon.ContextMenu.MenuItems.Cast<MenuItem>().Select(item => item.Text));
            }
            finally { Close(tray); }
        }

        [Fact]
        public void ControlReleaseExplodesAtThePointerAndOtherKeysDoNot()
        {
            var tray = new RodentTray();
            try
            {
                XDo("mousemove 400 300");
                Release("a");
                // Releasing a non-Control key must start no explosion.
                Assert.Empty(tray.ImageBomb.Images);
                Release("Control_L");
                Assert.Equal(400, tray.Rodent_X);
                Assert.Equal(300, tray.Rodent_Y);
                int frames = Resources.SmallExplosion.GetFrameCount(FrameDimension.Time);
                // Frames may arrive over several ticks, so wait instead of asserting at once.
                Assert.True(Pump(() => tray.ImageBomb.Images.Count == frames));
                // Each placeholder frame has a colour of its own: the overlay plays them all, not one.
                Assert.Equal(frames, tray.ImageBomb.Images.Cast<Bitmap>().Select(frame => frame.GetPixel(5, 5)).Distinct().Count());
                // A later release plays its own frames in place of the earlier ones.
                Release("Control_L");
                Assert.Equal(frames, tray.ImageBomb.Images.Count);
            }
            finally { Close(tray); }
        }

        [Fact]
        public void CloseHidesTheIconAndReleasesTheEvents()
        {
            var tray = new RodentTray();
            Close(tray);
            Assert.False(tray.RodentIcon.Visible);
            Release("Control_L");
            // No frames after a Control release shows the closed tray no longer hears events.
            Assert.Empty(tray.ImageBomb.Images);
        }
    }
}
