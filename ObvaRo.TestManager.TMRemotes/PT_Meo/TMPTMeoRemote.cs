/*
 * Configures a form as the "PT-Meo" remote with rounded corners. Initialize sets a 151x570 client
 * size and a background image, clears TransparencyKey, adds the buttons, sets the inherited
 * geometry fields and builds gp from four elliptical corner arcs. TMremote_Paint runs the base
 * handler first and then sets the form's Region from gp. Initialize must run before the first
 * paint, since gp only exists after it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ObvaRo.TestManager.TMRemoteControlBase;
using ObvaRo.TestManager.TMRemoteControlBase.Forms;

namespace ObvaRo.TestManager.TMRemotes.PT_Meo
{
    [TMRemote("PT-Meo")]
    public sealed class TMPTMeoRemote : TMFormRemote
    {
        /// <summary>
        /// Window outline built in Initialize and read on every paint to make a new Region.
        /// </summary>
        private GraphicsPath gp;

        
        private void InitializeComponent()
        {
        }

        public override Size Size
        {
            get { return new Size(151, 570); }
        }


        public override void Initialize(Form parent)
        {
            // A missing "$this.BackgroundImage" entry makes GetObject return null, which leaves
            // the form without an image.
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(TMPTMeoRemote));
            parent.AutoScaleBaseSize = new Size(5, 13);
            parent.BackgroundImage = (System.Drawing.Image)(resources.GetObject("$this.BackgroundImage"));
            parent.ClientSize = Size;
            // With Color.Empty no color is keyed out, so only the Region set during painting
            // shapes the window.
            parent.TransparencyKey = Color.Empty;

            // Key names here start with a capital letter, as in "Power" and "Vol+", and are passed
            // on exactly as written.
            AddButton(60, 33, "Power", "Power");
            AddButton(14, 71, "Info", "Info");
            AddButton(46, 72, "Menu", "Menu");
            AddButton(79, 70, "Mute", "Mute");
            AddButton(111, 71, "Mosaic", "Mosaic");

            AddButton(16, 93, "TV", "TV");
            AddButton(47, 93, "Radio", "Radio");
            AddButton(80, 93, "VOD", "VOD");
            AddButton(112, 93, "HD", "HD");

            AddButton(16, 114, "Back", "Back");
            AddButton(103, 114, "Exit", "Exit");

            AddButton(46, 129, "Up", "Up");
            AddButton(29, 146,  "Left", "Left");
            AddButton(98, 146, "Right", "Right");
            AddButton(47, 197, "Down", "Down");
            AddButton(54, 154, "OK", "OK");

            AddButton(16, 225, "PageUp", "Page_Up");
            AddButton(104, 225, "PageDown", "Page_Down");
            AddButton(20, 246, "SkipBack", "Fast_Backward");
            AddButton(107, 247, "SkipFwd", "Fast_Forward");
            AddButton(55, 242, "Play", "Play");
            AddButton(43, 280, "Rec", "Rec");
            AddButton(85, 280, "Stop", "Stop");

            AddButton(20, 294, "Vol+", "Volume_Up");
            AddButton(20, 326, "Vol-", "Volume_Down");
            AddButton(107, 294, "Channel+", "Channel_Up");
            AddButton(107, 324, "Channel-", "Channel_Down");
            AddButton(60, 316, "Recordings", "Recordings");

            AddButton(16, 359, "1", "1");
            AddButton(60, 359, "2", "2");
            AddButton(103, 358,  "3", "3");

            AddButton(16, 379, "4", "4");
            AddButton(59, 380, "5", "5");
            AddButton(104, 380, "6", "6");

            AddButton(16, 400, "7", "7");
            AddButton(59, 401, "8", "8");
            AddButton(103, 400, "9", "9");

            AddButton(16, 421, "Asterisk", "Asterisk");
            AddButton(59, 422, "0", "0");
            AddButton(104, 421, "#", "#");

            AddButton(15, 442, "Red", "Red");
            AddButton(48, 442, "Green", "Green");
            AddButton(80, 442, "Yellow", "Yellow");
            AddButton(112, 442, "Blue", "Blue");

            irFlashBounds = new Rectangle(16, 18, 10, 10);
            xLeft = 128;
            xTop = 18;
            xSize = 8;

            // With xLeft 128, xTop 18 and xSize 8, the corners are (128,18), (128,26), (136,18)
            // and (136,26), and xRect is the 8 by 8 square they bound.
            xTopLeft = new Point(xLeft, xTop);
            xBotLeft = new Point(xLeft, xTop + xSize);
            xTopRight = new Point(xLeft + xSize, xTop);
            xBotRight = new Point(xLeft + xSize, xTop + xSize);
            xRect = new Rectangle(xTopLeft, new Size(xSize, xSize));

            // Each arc is 44 wide and 30 tall, so the corners are flatter than they are tall. The
            // left arcs start at x 1, the right arcs span x 105 to 149 of 151, the top arcs span y
            // 1 to 31, and the bottom arcs span y 538 to 568 of 570. The sweeps trace bottom-left,
            // bottom-right, top-right and then top-left, joined by straight edges.
            gp = new GraphicsPath();

            gp.AddArc(new Rectangle(1, 538, 44, 30), 180, -90);
            gp.AddArc(new Rectangle(105, 538, 44, 30), 90, -90);
            gp.AddArc(new Rectangle(105, 1, 44, 30), 0, -90);
            gp.AddArc(new Rectangle(1, 1, 44, 30), 270, -90);
        }


        /// <summary>
        /// The base handler runs before the Region is replaced, so its painting comes first. A
        /// sender that is not a Form still gets the base call but keeps its Region.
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
