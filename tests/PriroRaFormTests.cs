using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObvaRo.IR;
using ObvaRo.PriroRa;
using ObvaRo.PriroRa.MappingEditors;
using ObvaRo.PriroRa.Mappings;
using ObvaRo.PriroRa.Mappings.Actions;
using ObvaRo.PriroRa.Options;
using Xunit;

namespace ObvaRo.Tests
{
    public class PriroRaFormTests : FormTest
    {
        /// <summary>
        /// The main window as Program starts it, with the mappings of earlier runs gone.
        /// </summary>
        private static void Run(Action<PriroRaForm> body, bool networkSearch = true)
        {
            var form = Start(networkSearch);
            try
            {
                body(form);
            }
            finally
            {
                form.Close();
                form.Dispose();
            }
        }

        private static PriroRaForm Start(bool networkSearch)
        {
            File.Delete(PriroRaForm.MappingsFile);
            var options = new OptionValues();
            options.Load(PriroRaForm.OptionsKey);
            options.DoIrNetBoxSearch = networkSearch;
            var form = new PriroRaForm();
            form.Show();
            return form;
        }

        private static MenuItem DeviceItem(PriroRaForm form, string name)
        {
            return form.Menu.MenuItems[0].MenuItems.OfType<ObvaRoMenuItem>().First(i => i.LocationInfo.Name == name);
        }

        private static void Map(PriroRaForm form, string button, string hex, PriroRa.Mappings.Actions.Action action)
        {
            var signal = new ModulatedSignal { Name = button, SigData = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray() };
            form.DefaultMappingSet.AddSignal("TV", signal);
            form.DefaultMappingSet.AddMapping(new Mapping { RemoteName = "TV", RemoteButton = button, Action = action });
        }

        [Fact]
        public void SearchFillsTheObvaRoMenu()
        {
            Run(form => Assert.Equal(new[] { "box3 (IRNB_MK3)", "box4 (IRNB_MK4)", "adaptor1 (XMOS_USB)", "x1 (RRX)", "input1 (RR3)", "-", "Find devices", "Options..." },
                    form.Menu.MenuItems[0].MenuItems.Cast<MenuItem>().Select(i => i.Text)));
        }

        [Fact]
        public void WithoutNetworkSearchOnlyUsbDevicesAreFound()
        {
            Run(form => Assert.Equal(new[] { "adaptor1", "x1", "input1" }, form.Menu.MenuItems[0].MenuItems.OfType<ObvaRoMenuItem>().Select(i => i.LocationInfo.Name)), false);
        }

        [Fact]
        public void ChoosingADeviceConnectsOnlyIObvaRo4Units()
        {
            Run(form =>
            {
                DeviceItem(form, "box4").PerformClick();
                Assert.True(DeviceItem(form, "box4").Checked);
                Assert.True(((ObvaRoMenuItem)DeviceItem(form, "box4")).LocationInfo.GetObvaRo().IsConnected());
                DeviceItem(form, "adaptor1").PerformClick();
                Assert.False(((ObvaRoMenuItem)DeviceItem(form, "adaptor1")).LocationInfo.GetObvaRo().IsConnected());
            });
        }

        [Fact]
        public void AReceivedSignalRunsItsMappedAction()
        {
            var started = Path.Combine(Folder, "mapped.txt");
            Run(form =>
            {
                Map(form, "Power", "A1B2C3", new StartExeAction("/usr/bin/touch", started));
                DeviceItem(form, "input1").PerformClick();
                Feed(InputSignals, "A1B2C3");
                Assert.True(Pump(() => File.Exists(started)));
            });
        }

        [Fact]
        public void LearningStoresTheSignalAndMapsTheChosenAction()
        {
            var started = Path.Combine(Folder, "learnt.txt");
            Run(form =>
            {
                form.Options.PostActionDelay = 75;
                DeviceItem(form, "input1").PerformClick();
                form.LearnMapping("Radio", "Play");
                WhenShown<ActionEditor>(editor =>
                {
                    editor.Controls.OfType<ComboBox>().Single().SelectedItem = "Start Exe";
                    var action = (StartExeAction)editor.EditedAction;
                    action.ExeFileName = "/usr/bin/touch";
                    action.ExeArgs = started;
                    ((Button)editor.AcceptButton).PerformClick();
                });
                Feed(InputSignals, "0102030405");
                Assert.True(Pump(() => form.DefaultMappingSet.Mappings.Length == 1));
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, ((ModulatedSignal)form.DefaultMappingSet.SignalDB.GetAVDevice("Radio").GetSignal("Play")).SigData);
                Assert.Equal(75, form.DefaultMappingSet.Mappings[0].Action.PostActionDelay);
                Feed(InputSignals, "0102030405");
                Assert.True(Pump(() => File.Exists(started)));
            });
            Assert.Single(AllMappingSets.Load(PriroRaForm.MappingsFile).GetMappingSet("Default").Mappings);
        }

        [Fact]
        public void SignalsWithinThePostActionDelayAreDropped()
        {
            Run(form =>
            {
                ReadNew(User32Log, 0);
                Map(form, "Up", "0A0B", new KeyAction { Key = KeyAction.VK_CODE.UP, PostActionDelay = 2000 });
                DeviceItem(form, "input1").PerformClick();
                Feed(InputSignals, "0A0B");
                Feed(InputSignals, "0A0B");
                Assert.True(Pump(() => form.Controls.OfType<TextBox>().Single().Text.Contains("dropped")));
                Assert.Equal(new[] { "key 0x26 down", "key 0x26 up" }, ReadNew(User32Log, 2));
            });
        }

        [Fact]
        public void AnUnrecognisedSignalRepeatsAnAutoRepeatAction()
        {
            Run(form =>
            {
                ReadNew(User32Log, 0);
                Map(form, "Down", "0C0D", new KeyAction { Key = KeyAction.VK_CODE.DOWN, PostActionDelay = 0, AutoRepeatAction = true });
                DeviceItem(form, "input1").PerformClick();
                Feed(InputSignals, "0C0D");
                Feed(InputSignals, "FFFF");
                Assert.True(Pump(() => form.Controls.OfType<TextBox>().Single().Text.Contains("repeating")));
                Assert.Equal(4, ReadNew(User32Log, 4).Count(l => l.StartsWith("key 0x28")));
            });
        }

        [Fact]
        public void OptionsDialogSavesItsValuesForTheNextStart()
        {
            Run(form =>
            {
                WhenShown<OptionsDialog>(dialog =>
                {
                    foreach (var box in dialog.Controls.OfType<GroupBox>().SelectMany(g => g.Controls.OfType<CheckBox>()).Where(c => c.Text.StartsWith("Hide window")))
                        box.Checked = true;
                    ((Button)dialog.AcceptButton).PerformClick();
                });
                form.Menu.MenuItems[0].MenuItems.Cast<MenuItem>().Single(i => i.Text == "Options...").PerformClick();
            });
            Run(form => Assert.True(form.Options.HideOnMinimize));
        }

        [Fact]
        public void MacroOutputActionExecutesTheNamedMacro()
        {
            Run(form =>
            {
                ReadNew(OutputLog, 0);
                form.AllMappingSets.AddMacro(new Macro.Macro { Name = "Lights", Signals = { new ModulatedSignal { Name = "On", SigData = new byte[] { 1 } }, new ModulatedSignal { Name = "Dim", SigData = new byte[] { 2, 3 } } } });
                new MacroOutputAction { MacroName = "Lights" }.DoAction();
                Assert.Equal(new[] { "Output signal 'On': 01", "Output signal 'Dim': 02-03" }, ReadNew(OutputLog, 2));
                new MacroOutputAction { MacroName = "Missing" }.DoAction();
                Assert.Empty(ReadNew(OutputLog, 0));
            });
        }
    }
}
