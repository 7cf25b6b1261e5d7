using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace ObvaRo.Tests
{
    /// <summary>
    /// Runs WinForms windows on the test thread: pumps their messages, and answers the next modal
    /// dialog of a type from inside its own message loop.
    /// </summary>
    public abstract class FormTest : SimulatedDevicesTest
    {
        public static bool Pump(Func<bool> until, int milliseconds = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return until();
        }

        public static void WhenShown<T>(Action<T> answer, string title = null) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (title == null || f.Text == title));
                if (form == null)
                    return;
                timer.Dispose();
                answer(form);
            };
            timer.Start();
        }

        public static void Feed(string file, string line)
        {
            File.AppendAllText(file, line + "\n");
        }
    }
}
