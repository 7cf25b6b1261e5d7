/*
 * Configures a form as the "Austar" remote. Initialize sizes a borderless form to 190x600, gives
 * it a background image from this type's resources and then calls AddButtons. AddButtons places 35
 * buttons and sets the inherited geometry fields. Each AddButton call passes two coordinates
 * inside the 190x600 area and two strings. The corner points at the end are derived from xLeft,
 * xTop and xSize, so those three are assigned first.
 */
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using ObvaRo.TestManager.TMRemoteControlBase;
using ObvaRo.TestManager.TMRemoteControlBase.Forms;

namespace ObvaRo.TestManager.TMRemotes.Austar
{
    [TMRemote("Austar")]
    public sealed class TMAustarRemote : TMFormRemote
    {

        /// <summary>
        /// Fixed client size that Initialize copies to parent.ClientSize, so every button position
        /// must fall within 190 by 600.
        /// </summary>
        public override Size Size
        {
            get { return new Size(190, 600); }
        }


        public override void Initialize(Form parent)
        {
            // Looks up resources named after this type's full name. GetObject returns null for a
            // missing key, which leaves the form with no background image.
            var resources = new ResourceManager(typeof(TMAustarRemote));

            parent.AutoScaleBaseSize = new Size(5, 13);
            parent.BackgroundImage = (Image)(resources.GetObject("$this.BackgroundImage"));
            parent.ClientSize = Size;
            // With no border or title bar, the client area is the whole window.
            parent.FormBorderStyle = FormBorderStyle.None;

            AddButtons();
        }


        private void AddButtons()
        {
            AddButton(122, 68, "power", "Power");
            AddButton(74, 66, "austar", "Austar");
            AddButton(36, 70, "music", "Music");
            AddButton(127, 129, "planner", "Planner");
            AddButton(100, 103, "active", "Active");
            AddButton(49, 103, "boxoffice", "BoxOffice");
            AddButton(19, 130, "tvguide", "TVGuide");
            AddButton(105, 154, "i", "Info");
            AddButton(62, 153, "setup", "Setup");
            AddButton(37, 278, "mute", "Mute");
            AddButton(73, 279, "back", "Back");
            AddButton(131, 277, "help", "Help");
            AddButton(74, 179, "up", "Up");
            AddButton(75, 249, "down", "Down");
            AddButton(120, 204, "right", "Right");
            AddButton(48, 205, "left", "Left");
            AddButton(79, 209, "select", "Select");
            AddButton(141, 185, "channel+", "Program+");
            AddButton(141, 239, "channel-", "Program-");
            AddButton(21, 185, "vol+", "Vol+");
            AddButton(21, 239, "vol-", "Vol-");
            AddButton(26, 317, "red", "Red");
            AddButton(61, 325, "green", "Green");
            AddButton(105, 324, "yellow", "Yellow");
            AddButton(140, 318, "blue", "Blue");
            AddButton(41, 361, "1", "1");
            AddButton(80, 363, "2", "2");
            AddButton(120, 361, "3", "3");
            AddButton(40, 397, "4", "4");
            AddButton(80, 400, "5", "5");
            AddButton(120, 397, "6", "6");
            AddButton(41, 432, "7", "7");
            AddButton(80, 435, "8", "8");
            AddButton(120, 433, "9", "9");
            AddButton(80, 472, "0", "0");

            irFlashBounds = new Rectangle(80, 30, 12, 12);
            // These must be set before the corner points below, which read xLeft, xTop and xSize;
            // moving them later would build the corners from earlier values.
            xLeft = 134;
            xTop = 14;
            xSize = 8;


            // These are the four corners of an xSize square whose top-left is (xLeft, xTop). With
            // 134, 14 and 8 they are (134,14), (134,22), (142,14) and (142,22), and xRect covers
            // the same 8 by 8 square.
            xTopLeft = new Point(xLeft, xTop);
            xBotLeft = new Point(xLeft, xTop + xSize);
            xTopRight = new Point(xLeft + xSize, xTop);
            xBotRight = new Point(xLeft + xSize, xTop + xSize);
            xRect = new Rectangle(xTopLeft, new Size(xSize, xSize));
        }

    }
}
