/*
 * Configures a form as the "HP MCE" remote and clips its window to a rounded rectangle. Initialize
 * sets a 144x600 client size and a background image from this type's resources, replaces crossPen,
 * adds the buttons, sets the inherited geometry fields and builds gp from four corner arcs.
 * TMremote_Paint then applies gp as the form's Region. Initialize has to run before the first
 * paint, because gp stays null until then.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using ObvaRo.TestManager.TMRemoteControlBase;
using ObvaRo.TestManager.TMRemoteControlBase.Forms;

namespace ObvaRo.TestManager.TMRemotes.HP_MCE {
    
    [TMRemote("HP MCE")]
    public sealed class TMHP_MCE_Remote : TMFormRemote {

        
        /// <summary>
        /// Outline of the window. It is built once in Initialize and turned into a new Region on
        /// each paint.
        /// </summary>
        private GraphicsPath gp;


        public override Size Size
        {
            get { return new Size(144, 600); }
        }


        public override void Initialize(Form parent)
        {
            // GetObject on this manager returns null for a missing key, which leaves the form
            // without a background image.
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(TMHP_MCE_Remote));
            parent.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            parent.BackgroundImage = (System.Drawing.Image)(resources.GetObject("$this.BackgroundImage"));
            parent.ClientSize = Size;
            // Replaces the inherited pen with a light gray pen one pixel wide.
            crossPen = new Pen(Color.LightGray, 1);

            AddButton(22, 36, "DVD", "DVD Menu");
            AddButton(60, 27, "power", "Standby");
            AddButton(106, 36, "TV", "TV");

            AddButton(21, 75, "red", "Red");
            AddButton(50, 75, "green", "Green");
            AddButton(78, 75, "yellow", "Yellow");
            AddButton(106, 74, "blue", "Blue");

            AddButton(22, 108, "rec", "Record");
            AddButton(60, 107, "play", "Play");
            AddButton(100, 107, "stop", "Stop");
            AddButton(20, 130, "rew", "Rew");
            AddButton(100, 130, "fwd", "Forward");
            AddButton(20, 154, "skip_bwd", "Replay");
            AddButton(59, 144, "pause", "Pause");
            AddButton(98, 154, "skip_fwd", "Skip");

            AddButton(20, 176, "back", "Back");
            AddButton(105, 175, "i", "More");

            AddButton(44, 196, "up", "Up");
            AddButton(22, 219, "left", "Left");
            AddButton(86, 218, "right", "Right");
            AddButton(44, 261, "down", "Down");
            AddButton(49, 223, "OK", "OK");

            AddButton(18, 311, "vol+", "Vol+");
            AddButton(19, 343, "vol-", "Vol-");
            AddButton(101, 310, "chan+", "Chan+");
            AddButton(101, 343, "chan-", "Chan-");
            AddButton(58, 358, "mute", "Mute");
            AddButton(55, 319, "MCE", "Media Center");

            AddButton(20, 391, "liveTV", "Live TV");
            AddButton(57, 392, "guide", "Guide");
            AddButton(97, 392, "live_rec", "Recorded TV");

            AddButton(20, 414, "1", "1");
            AddButton(57, 414, "2", "2");
            AddButton(96, 414, "3", "3");
            AddButton(20, 436, "4", "4");
            AddButton(58, 435, "5", "5");
            AddButton(97, 437, "6", "6");
            AddButton(21, 460, "7", "7");
            AddButton(58, 459, "8", "8");
            AddButton(96, 458, "9", "9");
            AddButton(20, 480, "star", "Star");
            AddButton(57, 481, "0", "0");
            AddButton(96, 482, "#", "#");

            AddButton(20, 504, "clear", "Clear");

            AddButton(58, 503, "print", "Print");
            AddButton(97, 504, "enter", "Enter");

            irFlashBounds = new Rectangle(69, 57, 7, 7);
            xLeft = 112;
            xTop = 10;
            xSize = 5;

            // With xLeft 112, xTop 10 and xSize 5, the corners are (112,10), (112,15), (117,10)
            // and (117,15).
            xTopLeft = new Point(xLeft, xTop);
            xBotLeft = new Point(xLeft, xTop + xSize);
            xTopRight = new Point(xLeft + xSize, xTop);
            xBotRight = new Point(xLeft + xSize, xTop + xSize);
            xRect = new Rectangle(xTopLeft, new Size(xSize, xSize));

            // Each 37x37 arc sits 3 pixels in from two edges: the right arcs span x 104 to 141 of
            // 144, and the bottom arcs span y 560 to 597 of 600. Sweeping -90 degrees from 180,
            // 90, 0 and 270 traces the bottom-left, bottom-right, top-right and top-left corners
            // in that order. The path joins each arc to the next with a straight edge.
            gp = new GraphicsPath();
            gp.AddArc(new Rectangle(3, 560, 37, 37), 180, -90);
            gp.AddArc(new Rectangle(104, 560, 37, 37), 90, -90);
            gp.AddArc(new Rectangle(104, 3, 37, 37), 0, -90);
            gp.AddArc(new Rectangle(3, 3, 37, 37), 270, -90);

        }


        /// <summary>
        /// Rebuilds the window Region from gp on every paint, so only pixels inside the rounded
        /// outline stay visible. A sender that is not a Form is ignored.
        /// </summary>
        public override void TMremote_Paint(object sender, PaintEventArgs e)
        {
            var f = sender as Form;
            if (f != null)
                f.Region = new Region(gp);
        }

    }
}
