/*
 * Runs a tray-only application that listens to global keyboard and mouse hooks and plays an
 * explosion animation wherever the cursor last was. The mouse hook keeps updating a stored cursor
 * position. Releasing a Control key builds a borderless, topmost, transparent form at that
 * position. The form then draws each time frame of an embedded animated image onto itself and is
 * disposed. Quitting from the tray menu hides the icon, detaches the hooks and ends the message
 * loop.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using Gma.System.MouseKeyHook;
using Rodent.Properties;

namespace Rodent.Classes
{
    class RodentTray : ApplicationContext
    {
        public NotifyIcon RodentIcon;
        private IKeyboardMouseEvents m_Events;
        /// <summary>
        /// Last cursor position reported by the mouse hook; it stays 0,0 until the first move event
        /// arrives.
        /// </summary>
        public int Rodent_X = 0;
        public int Rodent_Y = 0;
        /// <summary>
        /// Shared by every explosion and cleared before each one is loaded, so frames from an
        /// earlier explosion do not build up.
        /// </summary>
        public ImageList ImageBomb = new ImageList();

        public RodentTray()
        {
            InitializeComponent();
            RodentIcon.Icon = Resources.Rodent;
            RodentIcon.Visible = true;
            Subscribe(Hook.GlobalEvents());
        }

        private void InitializeComponent()
        {
            RodentIcon = new NotifyIcon();

            MenuItem RodentName = new MenuItem("Rodent Release 1.0");
            MenuItem quitItem = new MenuItem("Close The Application");
            var menu = new ContextMenu();
            menu.MenuItems.Add(RodentName);
            menu.MenuItems.Add("-");
            menu.MenuItems.Add(quitItem);
            RodentIcon.ContextMenu = menu;
            quitItem.Click += QuitMenuItem_Click;
        }

        private void QuitMenuItem_Click(object sender, EventArgs e)
        {
            // The icon is hidden before it is disposed so it leaves the tray, and the hooks are
            // released before the message loop ends.
            RodentIcon.Visible = false;
            RodentIcon.Dispose();
            Unsubscribe();
            Application.Exit();
        }
        public void CreateTheBombForm()
        {
            Form bombForm = new Form();
            bombForm.AutoScaleMode = AutoScaleMode.Dpi;

            // Make the form in the click-through transparent state, remove the border, set the background color and make it the topmost. 
            bombForm.FormBorderStyle = FormBorderStyle.None;
            bombForm.AllowTransparency = true;
            bombForm.BackColor = System.Drawing.Color.Black;
            bombForm.TransparencyKey = System.Drawing.Color.Black;
            bombForm.StartPosition = FormStartPosition.Manual;
            bombForm.ShowInTaskbar = false;
            bombForm.ClientSize = new Size(150, 204);
            bombForm.TopMost = true;

            bombForm.Activate();

            Application.DoEvents();
            // This places the form's corner 40 pixels up and left of the cursor, so a cursor at
            // (500, 300) puts the form at (460, 260).
            bombForm.Top = Rodent_Y - 40;
            bombForm.Left = Rodent_X - 40;
            ShowBomb(bombForm);
        }

        private void ShowBomb(Form bombForm)
        {
            bombForm.Show();

            // Each frame is scaled to 78 by 121 as it is added, which fits inside the 150 by 204
            // client area.
            ImageBomb.ImageSize = new Size(78, 121);
            Bitmap explosion = Resources.SmallExplosion;
            Image[] frames = getFrames(explosion);
            // The frames are separate bitmaps by this point, so the source image is no longer
            // needed.
            explosion.Dispose();
            ImageBomb.Images.Clear();
            for (int i=0; i<frames.Count(); i++)
            {
                ImageBomb.Images.Add(frames[i]);
            }
            Graphics g = Graphics.FromHwnd(bombForm.Handle);

            // The whole animation runs on the UI thread inside the key handler. DoEvents lets the
            // form repaint between frames, and each frame adds at least 20 ms, so 10 frames take
            // about 200 ms.
            for (int i = 0; i < frames.Count(); i++)
            {
                ImageBomb.Draw(g, new Point(1, 1), i);
                Application.DoEvents();
                Thread.Sleep(20);
            }

            g.Dispose();
            foreach (Image frame in frames) frame.Dispose();
            // Disposing the form closes it, which ends the explosion.
            bombForm.Dispose();
        }

        private Image[] getFrames(Image originalImg) //к нам приходит изображение целиком
        {
            // Counts the animation frames along the time dimension; the array gets one copied
            // bitmap per frame.
            int frames = originalImg.GetFrameCount(FrameDimension.Time);
            Image[] tmp = new Image[frames];
            for (int i = 0; i < frames; i++)
            {
                // A new Bitmap copies only the frame selected at that moment, so each frame must be
                // selected just before it is copied.
                originalImg.SelectActiveFrame(FrameDimension.Time, i);
                tmp[i] = new Bitmap(originalImg);
            }
            return tmp;
        }

        /// <summary>
        /// Subscribe to global events.
        /// </summary>
        private void Subscribe(IKeyboardMouseEvents events)
        {
            m_Events = events;
            m_Events.KeyUp += GlobalHookKeyUp;
            m_Events.MouseMove += M_GlobalHook_MouseMove;
        }

        /// <summary>
        /// Unsubscribe from all global events.
        /// </summary>
        public void Unsubscribe()
        {
            if (m_Events == null) return;
            m_Events.KeyUp -= GlobalHookKeyUp;
            m_Events.MouseMove -= M_GlobalHook_MouseMove;
            m_Events.Dispose();
        }

        /// <summary>
        /// Mouse hook event definition. Mouse's coordinates handled here. 
        /// </summary>
        private void M_GlobalHook_MouseMove(object sender, MouseEventArgs e)
        {
            Rodent_X = e.X;
            Rodent_Y = e.Y;
        }


        /// <summary>
        /// Keyboard events definition.
        /// Release either CTRL key to create an explosion overlay.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event argument.</param>
        private void GlobalHookKeyUp(object sender, KeyEventArgs e)
        {
            // Acts on key release, so holding Control down triggers one explosion rather than one
            // per key repeat.
            if (e.KeyCode == Keys.LControlKey || e.KeyCode == Keys.RControlKey)
            {
                CreateTheBombForm();
            }
        }
    }
}
