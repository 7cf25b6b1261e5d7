// Stand-in for the maker's device SDK: the device search over the simulated devices, and the
// search, error and signal viewer windows (plain forms).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ObvaRo.Util
{
    public static class RRUtil
    {
        private static LocationInfo[] found = new LocationInfo[0];

        /// <summary>
        /// Finds every device, network ones included.
        /// </summary>
        public static LocationInfo[] FindRedRats()
        {
            return found = LocationInfo.Simulated().ToArray();
        }

        /// <summary>
        /// Finds the devices of the given types without a network lookup.
        /// </summary>
        public static LocationInfo[] FindRedRats(LocationInfo.ObvaRoType types)
        {
            return found = LocationInfo.Simulated().Where(li => (li.RRType & types) != 0).ToArray();
        }

        /// <summary>
        /// The devices found by the last search.
        /// </summary>
        public static LocationInfo[] FindRedRatsNoLookup()
        {
            return found;
        }

        public static void DisposeOfAllRedRats()
        {
            foreach (var li in found)
                li.GetObvaRo().Dispose();
            found = new LocationInfo[0];
        }
    }
}

namespace ObvaRo.ObvaRoGUI
{
    public class ObvaRoSearchDialog : Form
    {
        public ObvaRoSearchDialog()
        {
            Text = "Searching for ObvaRo devices";
            ClientSize = new Size(300, 60);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Text = "Searching for ObvaRo devices...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }

    public class ExceptionMessageBox : Form
    {
        public ExceptionMessageBox(Exception exception) : this(exception.Message, exception)
        {
        }

        public ExceptionMessageBox(string message, Exception exception)
        {
            Text = "Error";
            ClientSize = new Size(400, 160);
            StartPosition = FormStartPosition.CenterScreen;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, Text = message + Environment.NewLine + exception });
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}

namespace ObvaRo.ObvaRoGUI.SignalView
{
    public class SignalViewerDialog : Form
    {
        public SignalViewerDialog()
        {
            Text = "Signal Viewer";
        }
    }
}
