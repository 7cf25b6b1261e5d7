using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObvaRo.TestManager.TMRemoteControlBase.Forms;
using Xunit;

namespace ObvaRo.Tests
{
    public class RemoteTests : FormTest
    {
        [Fact]
        public void EachNamedRemoteOpensAtItsSizeWithItsBackground()
        {
            // Exactly these five remotes are offered, compared in sorted order.
            Assert.Equal(new[] { "Austar", "HP MCE", "PT-Meo", "Sky", "T-Online" }, RemoteHost.Program.Remotes().Keys.OrderBy(n => n));
            foreach (var name in RemoteHost.Program.Remotes().Keys)
            {
                TMFormRemote remote;
                using (var form = RemoteWindow.Open(name, out remote))
                {
                    // The window's client area, the remote and its background are all the same
                    // size.
                    Assert.Equal(remote.Size, form.ClientSize);
                    Assert.Equal(remote.Size, form.BackgroundImage.Size);
                }
            }
        }

        [Fact]
        public void AButtonSendsItsSignalNameAndFlashes()
        {
            TMFormRemote remote;
            using (var form = RemoteWindow.Open("Sky", out remote))
            {
                var signals = new List<string>();
                remote.SignalOutput += (s, signal) => signals.Add(signal);
                RemoteWindow.Click(form, 121 + 5, 68 + 5);
                RemoteWindow.Click(form, 79 + 5, 472 + 5);
                // Two presses must report Power and then 0, in that order.
                Assert.Equal(new[] { "Power", "0" }, signals);
                var picture = new Bitmap(form.ClientSize.Width, form.ClientSize.Height);
                form.DrawToBitmap(picture, new Rectangle(Point.Empty, form.ClientSize));
                // The pressed button is drawn red at once. After 400 ms of pumping the flash is
                // over.
                Assert.Equal(Color.Red.ToArgb(), picture.GetPixel(86, 36).ToArgb());
                Pump(() => false, 400);
                form.DrawToBitmap(picture, new Rectangle(Point.Empty, form.ClientSize));
                Assert.NotEqual(Color.Red.ToArgb(), picture.GetPixel(86, 36).ToArgb());
            }
        }

        [Fact]
        public void TheCrossClosesAndElsewhereDragsTheWindow()
        {
            TMFormRemote remote;
            var form = RemoteWindow.Open("Austar", out remote);
            var start = form.Location;
            // A press away from the cross starts a drag. A move to (25,15) then shifts the window
            // by (20,10).
            RemoteWindow.Click(form, 5, 5);
            form.GetType().GetMethod("OnMouseMove", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(form, new object[] { new MouseEventArgs(MouseButtons.Left, 0, 25, 15, 0) });
            Assert.Equal(new Point(start.X + 20, start.Y + 10), form.Location);
            // A press on the cross closes and disposes the window.
            RemoteWindow.Click(form, 138, 18);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void ShapedRemotesSetTheirOutlineOnPaint()
        {
            foreach (var name in new[] { "HP MCE", "PT-Meo", "T-Online" })
            {
                TMFormRemote remote;
                using (var form = RemoteWindow.Open(name, out remote))
                {
                    // A shaped remote has no region until it is first painted.
                    Assert.Null(form.Region);
                    form.DrawToBitmap(new Bitmap(form.Width, form.Height), new Rectangle(0, 0, form.Width, form.Height));
                    Assert.NotNull(form.Region);
                }
            }
        }
    }

    /// <summary>
    /// Remote windows as the host example opens them. Apart from the test class, so that test
    /// discovery does not load the plug-in API (see SimulatedDevicesTest).
    /// </summary>
    internal static class RemoteWindow
    {
        public static Form Open(string name, out TMFormRemote remote)
        {
            remote = (TMFormRemote)System.Activator.CreateInstance(RemoteHost.Program.Remotes()[name]);
            var form = RemoteHost.Program.Open(remote, name);
            form.Show();
            return form;
        }

        public static void Click(Form form, int x, int y)
        {
            // OnMouseDown is protected, so reflection calls it with a single left click rather
            // than sending real input.
            form.GetType().GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(form, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }
    }
}
