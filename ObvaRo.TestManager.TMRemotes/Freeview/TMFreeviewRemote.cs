/*
 * Initialize configures a borderless form as a 198x424 Freeview remote. It loads the background
 * image from this type's resources, sets the window title to the form's own name, adds 28 buttons
 * and sets the inherited geometry fields. The corner points at the end are computed from xLeft,
 * xTop and xSize, so those three are assigned just before them.
 */
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using ObvaRo.TestManager.TMRemoteControlBase;
using ObvaRo.TestManager.TMRemoteControlBase.Forms;

namespace ObvaRo.TestManager.TMRemotes.Freeview
{
    public sealed class TMFreeviewRemote : TMFormRemote
    {
        /// <summary>
        /// Copied to parent.ClientSize in Initialize, so button coordinates must stay within 198 by
        /// 424.
        /// </summary>
        public override Size Size
        {
            get { return new Size(198, 424); }
        }


        public override void Initialize(Form parent)
        {
            // GetObject on this manager returns null when the key is absent, leaving
            // BackgroundImage unset.
            var resources = new ResourceManager(typeof(TMFreeviewRemote));
            
            parent.AutoScaleBaseSize = new Size(5, 13);
            parent.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            parent.ClientSize = Size;
            parent.FormBorderStyle = FormBorderStyle.None;
            parent.Text = parent.Name;

            AddButton(149, 27, "power", "Power");

            AddButton(13, 73, "1", "1");
            AddButton(59, 74, "2", "2");
            AddButton(102, 74, "3", "3");
            AddButton(13, 113, "4", "4");
            AddButton(59, 113, "5", "5");
            AddButton(102, 113, "6", "6");
            AddButton(13, 153, "7", "7");
            AddButton(59, 153, "8", "8");
            AddButton(102, 153, "9", "9");
            AddButton(59, 192, "0", "0");

            AddButton(13, 248, "info", "Info");
            AddButton(145, 248, "exit", "Exit");
            AddButton(13, 326, "text", "Text");
            AddButton(145, 322, "guide", "TV-Guide");
            AddButton(145, 73, "prog+", "Program+");
            AddButton(145, 113, "prog-", "Program-");
            AddButton(145, 153, "menu", "Menu");
            AddButton(145, 192, "mute", "Mute");

            AddButton(13, 376, "red", "Red");
            AddButton(57, 369, "green", "Green");
            AddButton(101, 369, "yellow", "Yellow");
            AddButton(145, 373, "blue", "Blue");

            AddButton(75, 275, "ok", "OK");
            AddButton(47, 265, "left", "Left");
            AddButton(67, 247, "up", "Up");
            AddButton(122, 266, "right", "Right");
            AddButton(69, 319, "down", "Down");
            
            // Spans y from -14 to 14, so only the lower 14 of its 28 pixels lie inside the client
            // area.
            irFlashBounds = new Rectangle(89, -14, 22, 28);
            xLeft = 120;
            xTop = 7;
            xSize = 8;
            
            // With xLeft 120, xTop 7 and xSize 8, the corners are (120,7), (120,15), (128,7) and
            // (128,15), and xRect is the 8 by 8 square between them.
            xTopLeft = new Point(xLeft, xTop);
            xBotLeft = new Point(xLeft, xTop + xSize);
            xTopRight = new Point(xLeft + xSize, xTop);
            xBotRight = new Point(xLeft + xSize, xTop + xSize);
            xRect = new Rectangle(xTopLeft, new Size(xSize, xSize));
        }

    }
}
