/*
 * Configures a form as the "Sky" remote. Initialize gives a borderless form a 186x600 client area
 * and a background image from this type's resources, places 35 buttons and sets the inherited
 * geometry fields. Each button is placed by a pixel pair inside that area plus two strings. The
 * corner points at the end are derived from xLeft, xTop and xSize, which are assigned just before
 * them.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Resources;
using ObvaRo.TestManager.TMRemoteControlBase;
using ObvaRo.TestManager.TMRemoteControlBase.Forms;

namespace ObvaRo.TestManager.TMRemotes.Sky
{
    [TMRemote("Sky")]
    public sealed class TMSkyRemote : TMFormRemote
    {
        /// <summary>
        /// Initialize copies this to parent.ClientSize, so every AddButton coordinate must lie
        /// within 186 by 600.
        /// </summary>
        public override Size Size
        {
            get { return new Size(186, 600); }
        }


        public override void Initialize(Form parent)
        {
            // Resources are found by this type's full name. A missing image key makes GetObject
            // return null, and the cast then leaves BackgroundImage empty.
            var resources = new ResourceManager(typeof(TMSkyRemote));

            parent.AutoScaleBaseSize = new Size(5, 13);
            parent.BackgroundImage = (Image)(resources.GetObject("$this.BackgroundImage"));
            parent.ClientSize = Size;
            // Without a border or title bar, the background image fills the entire window.
            parent.FormBorderStyle = FormBorderStyle.None;

            AddButton(121, 68, "power", "Power");
            AddButton(70, 64, "sky", "Sky");
            AddButton(33, 70, "tv", "TV");
            AddButton(125, 128, "interactive", "Interactive");
            AddButton(96, 102, "services", "Services");
            AddButton(44, 103, "boxoffice", "Box_Office");
            AddButton(17, 129, "tvguide", "TV_Guide");
            AddButton(102, 152, "i", "i");
            AddButton(33, 276, "text", "Text");
            AddButton(59, 153, "mute", "Mute");
            AddButton(71, 278, "backup", "Backup");
            AddButton(130, 275, "help", "Help");
            AddButton(72, 177, "up", "Up");
            AddButton(71, 248, "down", "Down");
            AddButton(118, 203, "right", "Right");
            AddButton(45, 201, "left", "Left");
            AddButton(76, 208, "select", "OK");
            AddButton(137, 183, "channel+", "Program+");
            AddButton(139, 242, "channel-", "Program-");
            AddButton(24, 185, "vol+", "Vol+");
            AddButton(23, 240, "vol-", "Vol-");
            AddButton(24, 317, "red", "Red");
            AddButton(58, 324, "green", "Green");
            AddButton(103, 324, "yellow", "Yellow");
            AddButton(138, 315, "blue", "Blue");
            AddButton(39, 360, "1", "1");
            AddButton(78, 364, "2", "2");
            AddButton(118, 361, "3", "3");
            AddButton(38, 396, "4", "4");
            AddButton(79, 400, "5", "5");
            AddButton(118, 397, "6", "6");
            AddButton(39, 433, "7", "7");
            AddButton(79, 436, "8", "8");
            AddButton(119, 433, "9", "9");
            AddButton(79, 472, "0", "0");

            // Must come before the corner points below, which are computed from xLeft, xTop and
            // xSize.
            irFlashBounds = new Rectangle(80, 30, 12, 12);
            xLeft = 134;
            xTop = 14;
            xSize = 8;


            // With 134, 14 and 8, the corners are (134,14), (134,22), (142,14) and (142,22), and
            // xRect covers the same 8 by 8 square.
            xTopLeft = new Point(xLeft, xTop);
            xBotLeft = new Point(xLeft, xTop + xSize);
            xTopRight = new Point(xLeft + xSize, xTop);
            xBotRight = new Point(xLeft + xSize, xTop + xSize);
            xRect = new Rectangle(xTopLeft, new Size(xSize, xSize));
        }

    }
}
