using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObvaRo.IR;
using ObvaRo.PriroRa;
using ObvaRo.PriroRa.MappingEditors;
using ObvaRo.PriroRa.Mappings;
using ObvaRo.PriroRa.Mappings.Actions;
using ObvaRo.PriroRa.Mappings.Actions.VariableTime;
using ObvaRo.PriroRa.ObvaRo;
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
            // File.Delete does nothing when the file is absent, so the first run also starts with
            // no mappings.
            File.Delete(PriroRaForm.MappingsFile);
            var options = new OptionValues();
            options.Load(PriroRaForm.OptionsKey);
            // The setter stores the flag under the form's key, so it has to be set before the form
            // that reads it is built.
            options.DoIrNetBoxSearch = networkSearch;
            var form = new PriroRaForm();
            form.Show();
            return form;
        }

        private static MenuItem DeviceItem(PriroRaForm form, string name)
        {
            // The first top menu lists the devices. Only its ObvaRoMenuItem entries carry a
            // device, so the separator and the commands are skipped.
            return form.Menu.MenuItems[0].MenuItems.OfType<ObvaRoMenuItem>().First(i => i.LocationInfo.Name == name);
        }

        private static void Click(PriroRaForm form, string text)
        {
            // Items are searched across every top menu by text, so the text must be unique among
            // them.
            form.Menu.MenuItems.Cast<MenuItem>().SelectMany(m => m.MenuItems.Cast<MenuItem>()).First(i => i.Text == text).PerformClick();
        }

        /// <summary>
        /// Answers the next prompt of this title with a name, typed or picked.
        /// </summary>
        private static void Answer(string title, string name)
        {
            // The handler has to be registered before the click that opens the prompt.
            WhenShown<Form>(prompt =>
            {
                // A prompt either takes typed text or offers a list. The first control of either
                // kind gets the name.
                var input = prompt.Controls.OfType<Control>().First(c => c is TextBox || c is ComboBox);
                if (input is ComboBox)
                    ((ComboBox)input).SelectedItem = name;
                else
                    input.Text = name;
                ((Button)prompt.AcceptButton).PerformClick();
            }, title);
        }

        /// <summary>
        /// Closes the next message box of this title; the result tells whether it was shown.
        /// </summary>
        private static Func<bool> Refusal(string title)
        {
            var shown = false;
            // The flag is captured by the returned function, so it can still be read after the box
            // has been closed.
            WhenShown<Form>(box => { shown = true; box.Close(); }, title);
            return () => shown;
        }

        private static string LogText(PriroRaForm form)
        {
            // The form holds exactly one TextBox, the log; Single throws if there are more.
            return form.Controls.OfType<TextBox>().Single().Text;
        }

        /// <summary>
        /// Learns the next signal fed to input1 with a Start Exe action that touches a file.
        /// </summary>
        private static void Learn(PriroRaForm form, string remote, string button, string line, string touched)
        {
            // LearnMapping only arms learning. The editor opens when the next signal arrives, so
            // its handler is set before the signal is fed.
            form.LearnMapping(remote, button);
            var answered = false;
            WhenShown<ActionEditor>(editor =>
            {
                answered = true;
                editor.Controls.OfType<ComboBox>().Single().SelectedItem = "Start Exe";
                var action = (StartExeAction)editor.EditedAction;
                action.ExeFileName = "/usr/bin/touch";
                action.ExeArgs = touched;
                ((Button)editor.AcceptButton).PerformClick();
            });
            Feed(InputSignals, line);
            Assert.True(Pump(() => answered));
        }

        private static void Map(PriroRaForm form, string button, string hex, PriroRa.Mappings.Actions.Action action)
        {
            // Two hex digits make one byte: "A1B2C3" gives 0xA1, 0xB2, 0xC3. An odd last digit is
            // dropped by the integer division.
            var signal = new ModulatedSignal { Name = button, SigData = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray() };
            form.DefaultMappingSet.AddSignal("TV", signal);
            form.DefaultMappingSet.AddMapping(new Mapping { RemoteName = "TV", RemoteButton = button, Action = action });
        }

        [Fact]
        public void SearchFillsTheObvaRoMenu()
        {
            // Network units are listed first, then USB units, then a separator and the two
            // commands.
            Run(form => Assert.Equal(new[] { "box3 (IRNB_MK3)", "box4 (IRNB_MK4)", "adaptor1 (XMOS_USB)", "x1 (RRX)", "input1 (RR3)", "-", "Find devices", "Options..." },
                    form.Menu.MenuItems[0].MenuItems.Cast<MenuItem>().Select(i => i.Text)));
        }

        [Fact]
        public void WithoutNetworkSearchOnlyUsbDevicesAreFound()
        {
            Run(form =>
            {
                Assert.Equal(new[] { "adaptor1", "x1", "input1" }, form.Menu.MenuItems[0].MenuItems.OfType<ObvaRoMenuItem>().Select(i => i.LocationInfo.Name));
                // Once searched, a unit is got by name without searching again and dropping it.
                var manager = new ObvaRoManager(form);
                // Lookup ignores case, and the connected x1 must still be connected after a second
                // lookup.
                var x1 = manager.GetObvaRo("x1");
                x1.Connect();
                Assert.NotNull(manager.GetObvaRo("INPUT1"));
                Assert.True(x1.IsConnected());
            }, false);
        }

        [Fact]
        public void ChoosingADeviceConnectsOnlyIObvaRo4Units()
        {
            Run(form =>
            {
                DeviceItem(form, "box4").PerformClick();
                Assert.True(DeviceItem(form, "box4").Checked);
                Assert.True(((ObvaRoMenuItem)DeviceItem(form, "box4")).LocationInfo.GetObvaRo().IsConnected());
                // adaptor1 is not an IObvaRo4 unit, so choosing it leaves it unconnected.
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
                // The option's delay is copied into a newly learnt action. The mapping is checked
                // for 75 below.
                form.Options.PostActionDelay = 75;
                DeviceItem(form, "input1").PerformClick();
                form.LearnMapping("Radio", "Play");
                var cancelled = false;
                // Cancelling the editor must store neither the signal nor the remote.
                WhenShown<ActionEditor>(editor => { cancelled = true; editor.Close(); });
                Feed(InputSignals, "0102030405");
                Assert.True(Pump(() => cancelled));
                Assert.Null(form.DefaultMappingSet.SignalDB.GetAVDevice("Radio"));

                Learn(form, "Radio", "Play", "0102030405", started);
                Assert.Single(form.DefaultMappingSet.Mappings);
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, ((ModulatedSignal)form.DefaultMappingSet.SignalDB.GetAVDevice("Radio").GetSignal("Play")).SigData);
                Assert.Equal(75, form.DefaultMappingSet.Mappings[0].Action.PostActionDelay);
                Feed(InputSignals, "0102030405");
                Assert.True(Pump(() => File.Exists(started)));

                // A different signal for a button that already has one is refused with a message
                // box, and the first signal stays.
                var refused = Refusal("Mapping Error");
                form.LearnMapping("Radio", "Play");
                Feed(InputSignals, "0102030406");
                Assert.True(Pump(refused));
                Assert.Single(form.DefaultMappingSet.SignalDB.GetAVDevice("Radio").Signals);
            });
            // Runs after the form is closed, so it checks what was saved to the file.
            Assert.Single(AllMappingSets.Load(PriroRaForm.MappingsFile).GetMappingSet("Default").Mappings);
        }

        [Fact]
        public void AnXmp1KeyIsLearntAsItsKeyAndRunsItsAction()
        {
            var started = Path.Combine(Folder, "xmp1.txt");
            Run(form =>
            {
                DeviceItem(form, "input1").PerformClick();
                // This input line is learnt as an XMP1 mapping, register 3 and key data 5, not as
                // a modulated signal.
                Learn(form, "Keyboard", "F5", "xmp1 3 5", started);
                var mapping = (XMP1Mapping)form.DefaultMappingSet.Mappings.Single();
                Assert.Equal(new[] { 3, 5 }, new[] { mapping.RegNumber, mapping.KeyData });
                Feed(InputSignals, "xmp1 3 5");
                Assert.True(Pump(() => File.Exists(started)));
            });
        }

        [Fact]
        public void NewAndDeletedSetsAreShownAndSavedAsTheDefault()
        {
            Run(form =>
            {
                Map(form, "Power", "0E0E", new KeyAction());
                WhenShown<Form>(prompt =>
                {
                    Assert.Contains(prompt.Controls.OfType<Label>(), l => l.Text == "New mapping set name:");
                    prompt.Controls.OfType<TextBox>().Single().Text = "Films";
                    ((Button)prompt.AcceptButton).PerformClick();
                }, "New mapping set name:");
                Click(form, "New mapping set...");
                Assert.Equal("Films", AllMappingSets.Load(PriroRaForm.MappingsFile).DefaultMappingSet);
                // The new set starts empty and is the one shown.
                Assert.Empty(form.Controls.OfType<ListView>().Single().Items);

                Click(form, "Delete mapping set");
                Assert.Equal("Default", AllMappingSets.Load(PriroRaForm.MappingsFile).DefaultMappingSet);
                Assert.Single(form.Controls.OfType<ListView>().Single().Items);

                // Deleting the last set leaves no default, so learning only writes to the log.
                Click(form, "Delete mapping set");
                form.LearnMapping("TV", "Mute");
                Assert.Contains("No default mapping set", LogText(form));
            });
        }

        [Fact]
        public void AMacroIsLearntRunByItsMappingRenamedAndDeletedOnceUnused()
        {
            Run(form =>
            {
                ReadNew(OutputLog, 0);
                DeviceItem(form, "input1").PerformClick();
                Answer("New macro name:", "Lights");
                Click(form, "New macro...");
                Feed(InputSignals, "0101");
                Feed(InputSignals, "0202");
                // Both signals must be learnt before the macro is ended, or the second is lost.
                Assert.True(Pump(() => LogText(form).Contains("signal 2 learnt")));
                Click(form, "End macro");
                Map(form, "Lamp", "0909", new MacroOutputAction { MacroName = "Lights", PostActionDelay = 0 });
                Feed(InputSignals, "0909");
                Assert.True(Pump(() => File.Exists(OutputLog)));
                // The macro replays its signals in the order they were learnt.
                Assert.Equal(new[] { "Output signal '1': 01-01", "Output signal '2': 02-02" }, ReadNew(OutputLog, 2));

                // Answers are registered in the order their prompts open: first the macro to pick,
                // then its new name.
                Answer("Macro:", "Lights");
                Answer("New macro name:", "Lamps");
                Click(form, "Rename macro...");
                Feed(InputSignals, "0909");
                Assert.True(Pump(() => File.Exists(OutputLog)));
                // The mapping follows the rename, so the same button still outputs both signals.
                Assert.Equal(2, ReadNew(OutputLog, 2).Length);

                // Deleting a macro that a mapping still uses is refused.
                var refused = Refusal("Macro Error");
                Answer("Macro:", "Lamps");
                Click(form, "Delete macro...");
                Assert.True(refused());
                form.DefaultMappingSet.RemoveMapping(form.DefaultMappingSet.Mappings.Single());
                Answer("Macro:", "Lamps");
                Click(form, "Delete macro...");
                new MacroOutputAction { MacroName = "Lamps" }.DoAction();
                // Once deleted, the macro outputs nothing.
                Assert.Empty(ReadNew(OutputLog, 0));
            });
            Assert.Empty(AllMappingSets.Load(PriroRaForm.MappingsFile).Macros);
        }

        [Fact]
        public void TheDefaultSetIsRenamedAndStaysTheDefaultButNotOntoATakenName()
        {
            Run(form =>
            {
                Map(form, "Power", "0E0E", new KeyAction());
                // A second set named Spare makes the later rename collide.
                form.AllMappingSets.AddMappingSet(new MappingSet { Name = "Spare" });
                Answer("Mapping set name:", "Lounge");
                Click(form, "Rename mapping set...");
                Assert.Single(form.Controls.OfType<ListView>().Single().Items);

                var refused = Refusal("Mapping Set Error");
                Answer("Mapping set name:", "Spare");
                Click(form, "Rename mapping set...");
                Assert.True(refused());
            });
            var saved = AllMappingSets.Load(PriroRaForm.MappingsFile);
            Assert.Equal("Lounge", saved.DefaultMappingSet);
            Assert.Single(saved.GetMappingSet("Lounge").Mappings);
        }

        [Fact]
        public void AnXUnitsInputRunsActionsAndStaysOnAfterFindDevices()
        {
            var started = Path.Combine(Folder, "x1.txt");
            Run(form =>
            {
                Map(form, "Eject", "5A5A5A", new StartExeAction("/usr/bin/touch", started) { PostActionDelay = 0 });
                DeviceItem(form, "x1").PerformClick();
                Feed(SignalsFile, "5A5A5A");
                Assert.True(Pump(() => File.Exists(started)));
                File.Delete(started);
                // Finding devices again must not switch off the chosen unit's input.
                Click(form, "Find devices");
                Feed(SignalsFile, "5A5A5A");
                Assert.True(Pump(() => File.Exists(started)));
            });
        }

        [Fact]
        public void TheActionEditorKeepsARefusedEditAndSetsAutomaticDelays()
        {
            Run(form =>
            {
                var overlapping = new VariableTimeAction();
                // The periods 0–200 and 100–300 overlap from 100 to 200, so accepting them is
                // refused.
                overlapping.ActionTimePeriods.Add(new ActionTimePeriod { StartTime = 0, EndTime = 200, Action = new KeyAction() });
                overlapping.ActionTimePeriods.Add(new ActionTimePeriod { StartTime = 100, EndTime = 300, Action = new KeyAction() });
                Map(form, "Hold", "0F0F", overlapping);
                form.Controls.OfType<ListView>().Single().Items[0].Selected = true;
                var keptOpen = false;
                WhenShown<ActionEditor>(editor =>
                {
                    // Registered inside the editor's handler so that it catches the box raised by
                    // the next accept.
                    Refusal("Action Error");
                    ((Button)editor.AcceptButton).PerformClick();
                    // A refused accept leaves DialogResult at None, which keeps the editor open.
                    keptOpen = editor.DialogResult == DialogResult.None;
                    editor.Controls.OfType<ComboBox>().Single().SelectedItem = "Audio Control";
                    ((AudioAction)editor.EditedAction).AudioControlAction = AudioAction.AudioOps.MUTE;
                    ((Button)editor.AcceptButton).PerformClick();
                });
                Click(form, "Edit action...");
                Assert.True(keptOpen);
                // Switching the action to mute also sets the mute delay.
                Assert.Equal(AudioAction.DEFAULT_MUTE_DELAY, form.DefaultMappingSet.Mappings.Single().Action.PostActionDelay);

                // A saved action, reopened, still switches its delay.
                Map(form, "Volume", "0E0E", new AudioAction { AudioControlAction = AudioAction.AudioOps.VOL_UP });
                // Only the second item is selected, so Edit acts on the new mapping.
                form.Controls.OfType<ListView>().Single().Items[0].Selected = false;
                form.Controls.OfType<ListView>().Single().Items[1].Selected = true;
                WhenShown<ActionEditor>(editor =>
                {
                    ((AudioAction)editor.EditedAction).AudioControlAction = AudioAction.AudioOps.MUTE;
                    ((Button)editor.AcceptButton).PerformClick();
                });
                Click(form, "Edit action...");
                Assert.Equal(AudioAction.DEFAULT_MUTE_DELAY, form.DefaultMappingSet.Mappings[1].Action.PostActionDelay);
            });
        }

        [Fact]
        public void TheProgramsConfigurationTracesWhatActionsDo()
        {
            var exe = typeof(PriroRaForm).Assembly.Location;
            // A trace switch reads the configuration file of its own domain, so the program's
            // .config is given a domain of its own.
            var domain = AppDomain.CreateDomain("PriroRa", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(exe), ConfigurationFile = exe + ".config" });
            try
            {
                // The lambda runs in the other domain, so the result comes back through domain
                // data rather than a captured variable.
                domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("traced", PriroRa.Mappings.Actions.Action.actionTraceSwitch.TraceInfo));
                Assert.True((bool)domain.GetData("traced"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void SignalsWithinThePostActionDelayAreDropped()
        {
            Run(form =>
            {
                ReadNew(User32Log, 0);
                // The second signal arrives within the 2000 ms delay and is dropped, so the key
                // goes down and up once (0x26 is VK_UP).
                Map(form, "Up", "0A0B", new KeyAction { Key = KeyAction.VK_CODE.UP, PostActionDelay = 2000 });
                DeviceItem(form, "input1").PerformClick();
                Feed(InputSignals, "0A0B");
                Feed(InputSignals, "0A0B");
                Assert.True(Pump(() => LogText(form).Contains("dropped")));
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
                // FFFF matches no mapping, so the last auto-repeat action runs again: four lines
                // for 0x28 (VK_DOWN), two down and up pairs.
                Feed(InputSignals, "FFFF");
                Assert.True(Pump(() => LogText(form).Contains("repeating")));
                Assert.Equal(4, ReadNew(User32Log, 4).Count(l => l.StartsWith("key 0x28")));
            });
        }

        [Fact]
        public void OptionsDialogSavesItsValuesForTheNextStart()
        {
            Run(form =>
            {
                var refused = Refusal("Parameter Error");
                var keptOpen = false;
                WhenShown<OptionsDialog>(dialog =>
                {
                    // Enter in a timing box accepts without leaving it.
                    var minPause = dialog.Controls.Find("mplTextBox", true).Single();
                    // Text that is not a number is refused, and the box is reset to the stored
                    // value with two decimals.
                    minPause.Text = "fast";
                    ((Button)dialog.AcceptButton).PerformClick();
                    keptOpen = refused() && dialog.DialogResult == DialogResult.None && minPause.Text == form.Options.RRMinPauseValue.ToString("F2");
                    foreach (var box in dialog.Controls.OfType<GroupBox>().SelectMany(g => g.Controls.OfType<CheckBox>()).Where(c => c.Text.StartsWith("Hide window")))
                        box.Checked = true;
                    ((Button)dialog.AcceptButton).PerformClick();
                });
                Click(form, "Options...");
                Assert.True(keptOpen);
            });
            // A new form reads its options from the store, so this proves the dialog saved them.
            Run(form => Assert.True(form.Options.HideOnMinimize));
        }
    }
}
