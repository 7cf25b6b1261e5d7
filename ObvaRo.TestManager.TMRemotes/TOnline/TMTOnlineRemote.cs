/*
 * Configures a form as the "T-Online" remote, shaped by a curved outline. Initialize sets a
 * 161x800 client size, a background image and a fixed window title. It then adds the buttons, sets
 * the inherited geometry fields, builds gp from four point lists and replaces crossPen and
 * blinkBrush. TMremote_Paint calls the base handler and then turns gp into the form's Region, so
 * Initialize must run before the first paint while gp is still null.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ObvaRo.TestManager.TMRemoteControlBase;
using ObvaRo.TestManager.TMRemoteControlBase.Forms;

namespace ObvaRo.TestManager.TMRemotes.TOnline
{
    [TMRemote("T-Online")]
    public sealed class TMTOnlineRemote : TMFormRemote
    {
        /// <summary>
        /// Outline of the window. It is filled in by Initialize and converted to a new Region on
        /// every paint.
        /// </summary>
        private GraphicsPath gp;


        public override Size Size
        {
            get { return new Size(161, 800); }
        }


        public override void Initialize(Form parent)
        {
            // GetObject returns null when the resource key is missing, which leaves the form with
            // no background image.
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(TMTOnlineRemote));
            parent.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            parent.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            parent.ClientSize = Size;
            parent.Text = "T-Online Remote Control";
            // ResumeLayout(false) turns layout logic back on without forcing an immediate layout
            // pass.
            parent.ResumeLayout(false);

            // Key names mix cases and forms, such as "V+", "Suppr" and "Entree"; each is passed on
            // exactly as written.
            AddButton(112, 23, "power", "Power");
            AddButton(18, 62, "1", "1");
            AddButton(65, 62, "2", "2");
            AddButton(114, 63, "3", "3");
            AddButton(18, 99, "4", "4");
            AddButton(66, 100, "5", "5");
            AddButton(115, 99, "6", "6");
            AddButton(18, 137, "7", "7");
            AddButton(67, 137, "8", "8");
            AddButton(114, 136, "9", "9");
            AddButton(19, 174, "Suppr", "Suppr");
            AddButton(66, 174, "0", "0");
            AddButton(114, 175, "Entree", "Entree");
            AddButton(18, 227, "V+", "Vol+");
            AddButton(18, 323, "V-", "Vol-");
            AddButton(113, 227, "P+", "Program+");
            AddButton(114, 324, "P-", "Program-");
            AddButton(56, 267, "OK", "OK");

            AddButton(60, 359, "Menu", "Menu");

            AddButton(52, 232, "up", "Up");
            AddButton(23, 264, "left", "Left");
            AddButton(115, 264, "right", "Right");
            AddButton(53, 329, "down", "Down");

            AddButton(18, 385, "Retour", "Retour");
            AddButton(53, 386, "Sortie", "Sortie");
            AddButton(87, 386, "Guide", "Guide");
            AddButton(121, 386, "Video", "Video");

            AddButton(18, 426, "i", "Info");
            AddButton(66, 426, "Recent", "Recent");
            AddButton(114, 427, "DVR", "DVR");

            AddButton(18, 464, "Stop", "Stop");
            AddButton(66, 464, "Play", "Play");
            AddButton(113, 464, "Rec", "Record");

            AddButton(18, 512, "Skip-", "Skip-");
            AddButton(52, 511, "Rewind", "Rewind");
            AddButton(86, 511, "FFWD", "FFwd");
            AddButton(121, 511, "Skip+", "Skip+");

            AddButton(18, 547, "red", "Red");
            AddButton(52, 547, "green", "Green");
            AddButton(87, 548, "yellow", "Yellow");
            AddButton(121, 548, "blue", "Blue");

            AddButton(18, 582, "mute", "Mute");
            AddButton(52, 582, "Music", "Music");
            AddButton(87, 583, "Option", "Option");

            // A 9 by 8 rectangle whose top-left corner is at (38,35).
            irFlashBounds = new Rectangle(38, 35, 9, 8);
            xLeft = 135;
            xTop = 10;
            xSize = 8;

            // With xLeft 135, xTop 10 and xSize 8, the corners are (135,10), (135,18), (143,10)
            // and (143,18).
            xTopLeft = new Point(xLeft, xTop);
            xBotLeft = new Point(xLeft, xTop + xSize);
            xTopRight = new Point(xLeft + xSize, xTop);
            xBotRight = new Point(xLeft + xSize, xTop + xSize);
            xRect = new Rectangle(xTopLeft, new Size(xSize, xSize));

            // The outline starts on the left edge at (1,779) and runs along the bottom through
            // (80,800) up to (161,779). A straight segment then climbs the right side to (161,8),
            // the top runs through (80,0) to (1,8), and filling the Region closes the left side
            // back to the start.
            gp = new GraphicsPath();
            // Neighbouring lists share an endpoint, (80,800) here and (80,0) on top, so
            // consecutive curves meet without a gap. The lowest point, (80,800), lies on the
            // form's bottom edge of 800.
            var bottomLeftCurve = new[]
             {
                new Point(1, 779),
                new Point(1, 780),
                new Point(1, 781),
                new Point(2, 782),
                new Point(3, 783),
                new Point(5, 785),
                new Point(7, 786),
                new Point(12, 788),
                new Point(30, 793),
                new Point(34, 794),
                new Point(39, 795),
                new Point(45, 796),
                new Point(50, 797),
                new Point(61, 798),
                new Point(70, 799),
                new Point(80, 800)
             };

            var bottomRightCurve = new Point[]
             {
                new Point(80, 800),
                new Point(92, 799),
                new Point(99, 798),
                new Point(110, 797),
                new Point(115, 796),
                new Point(120, 795),
                new Point(126, 794),
                new Point(130, 793),
                new Point(133, 792),
                new Point(139, 791),
                new Point(152, 787),
                new Point(159, 782),
                new Point(160, 781),
                new Point(160, 780),
                new Point(161, 779),
             };

            var topRightCurve = new Point[]
             {
                 new Point(161, 8),
                 new Point(160, 7),
                 new Point(159, 4),
                 new Point(158, 3),
                 new Point(156, 2),
                 new Point(140, 1),
                 new Point(80, 0)
             };

            var topLeftCurve = new Point[]
             {        
                 new Point(80, 0),
                 new Point(20, 1),
                 new Point(4, 2),
                 new Point(3, 3),
                 new Point(2, 4),
                 new Point(1, 7),
                 new Point(1, 8)
             };

            // AddCurve fits a cardinal spline through each point list. Curves added without
            // StartFigure are joined by straight lines, which is what produces the long right edge
            // between (161,779) and (161,8).
            gp.AddCurve(bottomLeftCurve);
            gp.AddCurve(bottomRightCurve);
            gp.AddCurve(topRightCurve);
            gp.AddCurve(topLeftCurve);

            // Color.Empty keys out no color, so the Region alone decides which pixels show.
            parent.TransparencyKey = Color.Empty;
            // Replaces the inherited pen and brush with a dark gray pen 2 pixels wide and a
            // green-yellow brush.
            crossPen = new Pen(Color.DarkGray, 2);
            blinkBrush = new SolidBrush(Color.GreenYellow);

        }


        /// <summary>
        /// Runs the base handler first and then clips the form to gp. A sender that is not a Form
        /// gets only the base call.
        /// </summary>
        public override void TMremote_Paint(object sender, PaintEventArgs e)
        {
            base.TMremote_Paint(sender, e);
            var f = sender as Form;
            if (f != null)
                f.Region = new Region(gp);
        }

    }
}
