// Stand-in for the TestManager host's plug-in API: the base of a WinForms remote. The remote lays
// out its buttons in Initialize; the host hooks its form's Paint, MouseDown and MouseMove to the
// handlers below and receives each button's signal name through SignalOutput.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ObvaRo.TestManager.TMRemoteControlBase.Forms
{
    public abstract class TMFormRemote
    {
        /// <summary>The area of a button around the point given to AddButton.</summary>
        public static readonly Size ButtonSize = new Size(24, 20);

        private readonly List<KeyValuePair<Rectangle, string>> buttons = new List<KeyValuePair<Rectangle, string>>();
        private Point dragStart;
        private bool flashOn;

        protected Rectangle irFlashBounds;
        protected int xLeft;
        protected int xTop;
        protected int xSize;
        protected Point xTopLeft;
        protected Point xBotLeft;
        protected Point xTopRight;
        protected Point xBotRight;
        protected Rectangle xRect;
        protected Pen crossPen = new Pen(Color.White, 2);
        protected Brush blinkBrush = new SolidBrush(Color.Red);

        /// <summary>Raised with the signal name of each button pressed.</summary>
        public event EventHandler<string> SignalOutput;

        public abstract Size Size { get; }

        public abstract void Initialize(Form parent);

        protected void AddButton(int x, int y, string key, string name)
        {
            buttons.Add(new KeyValuePair<Rectangle, string>(new Rectangle(new Point(x, y), ButtonSize), name));
        }

        public virtual void TMremote_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.DrawLine(crossPen, xTopLeft, xBotRight);
            e.Graphics.DrawLine(crossPen, xBotLeft, xTopRight);
            if (flashOn)
                e.Graphics.FillRectangle(blinkBrush, irFlashBounds);
        }

        /// <summary>
        /// A button sends its signal and flashes the indicator, the cross closes the window, and
        /// anywhere else starts a drag.
        /// </summary>
        public void TMremote_MouseDown(object sender, MouseEventArgs e)
        {
            var form = (Form)sender;
            if (xRect.Contains(e.Location))
            {
                form.Close();
                return;
            }
            var button = buttons.FirstOrDefault(b => b.Key.Contains(e.Location));
            if (button.Value == null)
            {
                dragStart = e.Location;
                return;
            }
            SignalOutput?.Invoke(this, button.Value);
            flashOn = true;
            form.Invalidate(irFlashBounds);
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, a) =>
            {
                timer.Dispose();
                flashOn = false;
                form.Invalidate(irFlashBounds);
            };
            timer.Start();
        }

        public void TMremote_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                var form = (Form)sender;
                form.Location = new Point(form.Left + e.X - dragStart.X, form.Top + e.Y - dragStart.Y);
            }
        }
    }
}
