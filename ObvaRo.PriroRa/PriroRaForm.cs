using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObvaRo.AVDeviceMngmt.Decode.Decoders.XMP1;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.Util;
using ObvaRo.PriroRa.MappingEditors;
using ObvaRo.PriroRa.MappingListView;
using ObvaRo.PriroRa.Mappings;
using ObvaRo.PriroRa.Mappings.Actions;
using ObvaRo.PriroRa.ObvaRo;
using ObvaRo.PriroRa.Options;
using Action = ObvaRo.PriroRa.Mappings.Actions.Action;

namespace ObvaRo.PriroRa {
    /// <summary>
    /// The main window: finds the devices, runs the action mapped to each signal received and
    /// edits the default mapping set.
    /// </summary>
    public class PriroRaForm : Form {
        /// <summary>
        /// Key under which the options and the device parameters are loaded and stored.
        /// </summary>
        public const string OptionsKey = "PriroRa";

        protected readonly ObvaRoManager obvaRoManager;
        protected readonly MenuItem obvaRoMenu = new MenuItem("&ObvaRo");
        protected readonly ListView mappingListView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };
        protected readonly TextBox logTextBox = new TextBox { Dock = DockStyle.Bottom, Height = 120, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        protected readonly TraceListener traceListener;
        protected NotifyIcon trayIcon;
        protected IObvaRo3 input;
        /// <summary>
        /// Action run for the last recognised signal. It is repeated for an unrecognised or
        /// unmapped signal when its AutoRepeatAction is set.
        /// </summary>
        protected Action lastAction;
        /// <summary>
        /// Signals arriving before this time are dropped. It starts at DateTime.MinValue, so
        /// nothing is dropped until an action has run.
        /// </summary>
        protected DateTime dropSignalsUntil;
        /// <summary>
        /// Remote and button names waiting for the next signal to be learnt, or null.
        /// </summary>
        protected string[] learnRequest;
        /// <summary>
        /// The macro whose signals are being learnt, or null.
        /// </summary>
        protected Macro.Macro macroRequest;

        /// <summary>
        /// Options are loaded before ApplyMouseOptions uses them. The mapping sets are loaded
        /// before DataChanged is hooked, so from then on each change saves the file and refreshes
        /// the list.
        /// </summary>
        public PriroRaForm() {
            Instance = this;
            Options = new OptionValues();
            Options.Load(OptionsKey);
            // A missing file yields a fresh set named Default, which is written only at the first
            // change.
            AllMappingSets = File.Exists(MappingsFile) ? AllMappingSets.Load(MappingsFile) : NewMappingSets();
            AllMappingSets.DataChanged += MappingSetsChanged;
            ApplyMouseOptions();
            obvaRoManager = new ObvaRoManager(this);

            Text = "PriroRa";
            Icon = (Icon)new ComponentResourceManager(typeof(PriroRaForm)).GetObject("$this.Icon");
            ClientSize = new Size(640, 480);
            foreach (var column in Enum.GetNames(typeof(MappingListViewItem.Columns)))
                mappingListView.Columns.Add(column, 100);
            Controls.Add(mappingListView);
            Controls.Add(logTextBox);
            Menu = new MainMenu(new[] {
                obvaRoMenu,
                new MenuItem("&Mappings", new[] {
                    new MenuItem("New mapping set...", (s, e) => NewMappingSet(Prompt("New mapping set name:"))),
                    new MenuItem("Rename mapping set...", (s, e) => RenameMappingSet(Prompt("Mapping set name:"))),
                    new MenuItem("Delete mapping set", (s, e) => DeleteMappingSet()),
                    new MenuItem("-"),
                    new MenuItem("Learn mapping...", (s, e) => LearnMapping(Prompt("Remote name:"), Prompt("Button name:"))),
                    new MenuItem("Edit action...", (s, e) => EditAction()),
                    new MenuItem("Delete mapping", (s, e) => DeleteMapping())
                }),
                new MenuItem("Ma&cros", new[] {
                    new MenuItem("New macro...", (s, e) => LearnMacro(Prompt("New macro name:"))),
                    new MenuItem("End macro", (s, e) => EndMacro()),
                    new MenuItem("Rename macro...", (s, e) => RenameMacro(Prompt("Macro:", MacroNames))),
                    new MenuItem("Delete macro...", (s, e) => DeleteMacro(Prompt("Macro:", MacroNames)))
                })
            });
            // Until devices are found, the menu holds only its fixed items.
            SetupObvaRoMenuItems(new List<LocationInfo>());
            // Trace output is copied into the log box. The listener is removed again when the form
            // closes.
            traceListener = new TextWriterTraceListener(new LogTraceListener(this));
            Trace.Listeners.Add(traceListener);
            ShowMappings();
        }

        public static PriroRaForm Instance { get; private set; }

        public AllMappingSets AllMappingSets { get; private set; }

        public OptionValues Options { get; private set; }

        public static string MappingsFile {
            get {
                // A non-empty OBVARO_SETTINGS names the folder. Otherwise it is
                // <ApplicationData>\ObvaRo, giving <ApplicationData>\ObvaRo\PriroRaMappings.xml.
                var folder = Environment.GetEnvironmentVariable("OBVARO_SETTINGS");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObvaRo");
                return Path.Combine(folder, "PriroRaMappings.xml");
            }
        }

        /// <summary>
        /// The default mapping set, or null when none is chosen.
        /// </summary>
        public MappingSet DefaultMappingSet {
            get {
                var name = AllMappingSets.DefaultMappingSet;
                // A default name that no longer matches any set also gives null.
                return name != null && AllMappingSets.ContainsName(name) ? AllMappingSets.GetMappingSet(name) : null;
            }
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            // Devices are only searched once the window loads. With EnableIROnStartup, the first
            // device that has a signal input is chosen; otherwise none is chosen until the user
            // picks one.
            obvaRoManager.FindRedRats();
            if (Options.EnableIROnStartup) {
                var first = RRUtil.FindRedRatsNoLookup().FirstOrDefault(li => InputOf(li) != null);
                if (first != null)
                    SelectObvaRo(first);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e) {
            // The listener writes into this form, so it is removed before the rest of the
            // teardown.
            Trace.Listeners.Remove(traceListener);
            // The input is switched off and unhooked before the devices are disconnected.
            if (input != null) {
                input.RCDetectorEnabled = false;
                input.RCDetectorSignalIn -= SignalIn;
            }
            obvaRoManager.DisconnectAll();
            base.OnFormClosed(e);
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            // Options can still be null when a resize is raised during construction. Minimising
            // moves the window to the tray only with HideOnMinimize.
            if (WindowState != FormWindowState.Minimized || Options == null || !Options.HideOnMinimize)
                return;
            Hide();
            // The tray icon is made once and reused. Clicking it restores the window and hides the
            // icon again.
            if (trayIcon == null) {
                trayIcon = new NotifyIcon { Icon = Icon, Text = Text };
                trayIcon.Click += (s, a) => { Show(); WindowState = FormWindowState.Normal; trayIcon.Visible = false; };
            }
            trayIcon.Visible = true;
        }

        public void SetupObvaRoMenuItems(List<LocationInfo> locations) {
            // Device items are rebuilt from the list given, with the default device checked. The
            // separator, Find devices and Options always come last.
            obvaRoMenu.MenuItems.Clear();
            foreach (var li in locations) {
                var item = new ObvaRoMenuItem(li) { RadioCheck = true, Checked = li == obvaRoManager.DefaultObvaRo };
                item.Click += (s, e) => SelectObvaRo(((ObvaRoMenuItem)s).LocationInfo);
                obvaRoMenu.MenuItems.Add(item);
            }
            obvaRoMenu.MenuItems.Add("-");
            obvaRoMenu.MenuItems.Add("Find devices", (s, e) => FindDevices());
            obvaRoMenu.MenuItems.Add("Options...", (s, e) => ShowOptions());
        }

        /// <summary>
        /// Searches again; the chosen device, when found again, is chosen again so that its input
        /// stays on.
        /// </summary>
        protected void FindDevices() {
            obvaRoManager.FindRedRats();
            // The chosen device is reconnected and its input restarted only if it is found again.
            // Otherwise the current input is left as it is.
            var chosen = RRUtil.FindRedRatsNoLookup().FirstOrDefault(li => li == obvaRoManager.DefaultObvaRo);
            if (chosen != null)
                SelectObvaRo(chosen);
        }

        /// <summary>
        /// The signal input of a device: an X unit's comes through its ObvaRoX instance.
        /// </summary>
        protected static IObvaRo3 InputOf(LocationInfo li) {
            var rr = li.GetObvaRo();
            // A device that is not an IObvaRo3 gives null, meaning it has no signal input.
            return (rr is ObvaRoXUsbDevice ? ObvaRoX.GetInstance((ObvaRoXUsbDevice)rr) : rr) as IObvaRo3;
        }

        /// <summary>
        /// Makes the device the default, connects it and, for an input device, starts its input.
        /// </summary>
        public void SelectObvaRo(LocationInfo li) {
            // The old input is disabled and unhooked first, so SignalIn is hooked to one device at
            // a time and never twice.
            if (input != null) {
                input.RCDetectorEnabled = false;
                input.RCDetectorSignalIn -= SignalIn;
            }
            obvaRoManager.DefaultObvaRo = li;
            obvaRoManager.Connect(li);
            input = InputOf(li);
            // Runs even with a null input.
            Options.LoadRRParams(OptionsKey, input);
            if (input != null) {
                if (Options.SetRRParams) {
                    input.MinPauseSize = Options.RRMinPauseValue;
                    // The delta is set in milliseconds, but the device counts in its own length
                    // units. LengthToMilliSec(1) is the milliseconds per unit, so with 0.5 ms per
                    // unit a delta of 2 ms becomes 4 units.
                    input.LengthMeasurementDelta = (int)Math.Round(Options.RRLengthDeltaValue / input.LengthToMilliSec(1));
                    input.MaxNumLengths = Options.RRMaxLengthsValue;
                }
                // The handler is hooked before detection is enabled, so the first signal is not
                // missed.
                input.RCDetectorSignalIn += SignalIn;
                input.RCDetectorEnabled = true;
            }
            foreach (var item in obvaRoMenu.MenuItems.OfType<ObvaRoMenuItem>())
                item.Checked = item.LocationInfo == li;
            Log("Using " + li + (input != null ? ", signal input enabled." : "."));
        }

        public void Log(string text) {
            // Signals arrive off the UI thread. The text is queued to the UI thread without
            // waiting.
            if (InvokeRequired) {
                BeginInvoke(new Action<string>(Log), text);
                return;
            }
            logTextBox.AppendText(text + Environment.NewLine);
        }

        /// <summary>
        /// Runs the action mapped to a received signal, or learns it when a mapping is being learnt.
        /// </summary>
        protected void SignalIn(object sender, EventArgs e) {
            var args = e as SignalEventArgs;
            // Anything other than a received signal is only logged, with the exception's message
            // when there is one.
            if (args == null || args.Action != SignalEventAction.IR_SIGNAL_RECEIVED) {
                Log("Signal input: " + (args != null && args.Exception != null ? args.Exception.Message : "no signal."));
                return;
            }
            // Learning a mapping comes first, then learning a macro. Both run on the UI thread and
            // bypass the post action delay.
            if (learnRequest != null) {
                BeginInvoke(new Action<ModulatedSignal>(Learn), args.ModulatedSignal);
                return;
            }
            if (macroRequest != null) {
                BeginInvoke(new Action<ModulatedSignal>(LearnMacroSignal), args.ModulatedSignal);
                return;
            }
            // The window was set from the PostActionDelay of the last action that ran; a delay of
            // 500 drops signals for 500 ms.
            if (DateTime.Now < dropSignalsUntil) {
                Log("Signal dropped within the post action delay.");
                return;
            }
            var set = DefaultMappingSet;
            if (set == null) {
                Log("No default mapping set.");
                return;
            }
            try {
                var key = set.SignalDB.DecodeSignal(args.ModulatedSignal);
                var action = key == null ? null : set.GetMappingAction(key);
                // A null key and a key with no mapping both fall back to the last action when it
                // auto-repeats.
                if (action == null && lastAction != null && lastAction.AutoRepeatAction) {
                    Log("Unrecognised signal, repeating: " + lastAction);
                    action = lastAction;
                } else if (action == null) {
                    Log(key == null ? "Unrecognised signal." : "No mapping for " + key + ".");
                    return;
                } else {
                    Log("Signal " + key + ": " + action);
                }
                // lastAction and the delay change only after DoAction returns. If it throws, the
                // error is logged and both keep their previous values.
                action.DoAction();
                lastAction = action;
                dropSignalsUntil = DateTime.Now.AddMilliseconds(action.PostActionDelay);
            } catch (Exception ex) {
                Log("Error handling signal: " + ex.Message);
            }
        }

        /// <summary>
        /// The next signal received is stored under these names and mapped to an action.
        /// </summary>
        public void LearnMapping(string remoteName, string buttonName) {
            // Null names come from a cancelled or empty prompt.
            if (remoteName == null || buttonName == null)
                return;
            if (DefaultMappingSet == null) {
                Log("No default mapping set to learn into.");
                return;
            }
            // Held until the next signal, which SignalIn routes to Learn ahead of any macro being
            // learnt.
            learnRequest = new[] { remoteName, buttonName };
            Log("Press the button '" + buttonName + "' of remote '" + remoteName + "'.");
        }

        protected void Learn(ModulatedSignal signal) {
            // A second signal queued before this one was handled finds the request gone and is
            // ignored.
            if (learnRequest == null)
                return;
            var remoteName = learnRequest[0];
            signal.Name = learnRequest[1];
            // Cleared before the dialog opens, so signals received meanwhile are handled normally.
            learnRequest = null;
            var set = DefaultMappingSet;
            // An XMP-1 key is mapped by its decoded key, any other signal by the names given.
            var xmp1Key = set.SignalDB.DecodeSignal(signal) as XMP1SignalKey;
            // Only non-XMP-1 signals are checked for a duplicate button name on that remote.
            if (xmp1Key == null && set.CheckForSignal(remoteName, signal)) {
                MessageBox.Show(this, "Remote " + remoteName + " already has a button named " + signal.Name + ".", "Mapping Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            using (var editor = new ActionEditor(null)) {
                // Cancelling discards the signal, and nothing is stored.
                if (editor.ShowDialog(this) != DialogResult.OK || editor.EditedAction == null)
                    return;
                var mapping = xmp1Key != null ? new XMP1Mapping(xmp1Key.RegNumber, xmp1Key.KeyData, xmp1Key.Modifiers)
                                              : new Mapping { RemoteName = remoteName, RemoteButton = signal.Name };
                mapping.Action = editor.EditedAction;
                try {
                    // Only non-XMP-1 signals are stored in the signal database, and they are
                    // stored before the mapping that names them. Any error from either is shown.
                    if (xmp1Key == null)
                        set.AddSignal(remoteName, signal);
                    set.AddMapping(mapping);
                    Log("Learnt " + mapping.RemoteName + ": " + mapping.RemoteButton + ".");
                } catch (Exception ex) {
                    MessageBox.Show(this, ex.Message, "Mapping Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        protected Mapping SelectedMapping {
            get {
                var item = mappingListView.SelectedItems.OfType<MappingListViewItem>().FirstOrDefault();
                return item != null ? item.Mapping : null;
            }
        }

        protected void EditAction() {
            var mapping = SelectedMapping;
            if (mapping == null)
                return;
            // The editor works on a copy, so cancelling leaves the stored action untouched.
            using (var editor = new ActionEditor(mapping.Action.Clone())) {
                if (editor.ShowDialog(this) != DialogResult.OK || editor.EditedAction == null)
                    return;
                // The mapping is not changed in place. A copy with the new action replaces it.
                var newMapping = (Mapping)mapping.Clone();
                newMapping.Action = editor.EditedAction;
                try {
                    DefaultMappingSet.ReplaceMapping(mapping, newMapping);
                } catch (Exception ex) {
                    MessageBox.Show(this, ex.Message, "Mapping Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        protected void DeleteMapping() {
            var mapping = SelectedMapping;
            if (mapping != null)
                DefaultMappingSet.RemoveMapping(mapping);
        }

        /// <summary>
        /// Adds a mapping set and makes it the default.
        /// </summary>
        protected void NewMappingSet(string name) {
            if (name == null)
                return;
            try {
                // The new set becomes the default, then the file is saved and the list shown
                // again. Only a duplicate name is caught here.
                AllMappingSets.AddMappingSet(new MappingSet { Name = name });
                AllMappingSets.DefaultMappingSet = name;
                MappingSetsChanged(this, EventArgs.Empty);
            } catch (MappingSetExistsException) {
                MessageBox.Show(this, "A mapping set named " + name + " already exists.", "Mapping Set Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        protected void DeleteMappingSet() {
            var set = DefaultMappingSet;
            if (set == null)
                return;
            AllMappingSets.DeleteMappingSet(set.Name);
            // The first remaining set becomes the default. With none left, the name is set to an
            // empty string rather than null.
            AllMappingSets.DefaultMappingSet = AllMappingSets.MappingSets.Select(s => s.Name).FirstOrDefault() ?? "";
            MappingSetsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The next signals received are stored in a new macro, until the macro is ended.
        /// </summary>
        public void LearnMacro(string name) {
            if (name == null)
                return;
            // Replaces any macro still being learnt, and its signals are lost.
            macroRequest = new Macro.Macro { Name = name };
            Log("Press the buttons of macro '" + name + "', then choose End macro.");
        }

        protected void LearnMacroSignal(ModulatedSignal signal) {
            if (macroRequest == null)
                return;
            // Signals are named by their 1-based position, so the third signal is named "3".
            signal.Name = (macroRequest.Signals.Count + 1).ToString();
            macroRequest.Signals.Add(signal);
            Log("Macro " + macroRequest.Name + ": signal " + signal.Name + " learnt.");
        }

        protected void EndMacro() {
            var macro = macroRequest;
            // Cleared before adding, so learning ends even when AddMacro throws.
            macroRequest = null;
            if (macro == null)
                return;
            try {
                AllMappingSets.AddMacro(macro);
                Log("Macro " + macro.Name + " added.");
            } catch (Exception ex) {
                MessageBox.Show(this, ex.Message, "Macro Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        protected string[] MacroNames {
            get { return AllMappingSets.Macros.Select(m => m.Name).ToArray(); }
        }

        protected void RenameMacro(string name) {
            // The new name is asked for only once a macro has been picked.
            var newName = name != null ? Prompt("New macro name:") : null;
            if (newName == null)
                return;
            try {
                AllMappingSets.UpdateMacroRef(name, newName);
            } catch (Exception ex) {
                MessageBox.Show(this, ex.Message, "Macro Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        protected void DeleteMacro(string name) {
            if (name == null)
                return;
            try {
                // Errors from GetMacro are shown by the same handler.
                AllMappingSets.RemoveMacro(AllMappingSets.GetMacro(name));
            } catch (Exception ex) {
                MessageBox.Show(this, ex.Message, "Macro Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Renames the default mapping set, which stays the default.
        /// </summary>
        protected void RenameMappingSet(string name) {
            var set = DefaultMappingSet;
            if (name == null || set == null)
                return;
            // The current name also counts, so renaming a set to its own name is refused.
            if (AllMappingSets.ContainsName(name)) {
                MessageBox.Show(this, "A mapping set named " + name + " already exists.", "Mapping Set Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            AllMappingSets.ChangeName(set.Name, name);
            AllMappingSets.DefaultMappingSet = name;
            MappingSetsChanged(this, EventArgs.Empty);
        }

        protected void ShowOptions() {
            var device = obvaRoManager.DefaultObvaRo;
            // The current device parameters are loaded first so the dialog shows them. New device
            // values reach the input only at the next SelectObvaRo.
            Options.LoadRRParams(OptionsKey, device != null ? InputOf(device) : null);
            using (var dialog = new OptionsDialog(Options, obvaRoManager.DefaultObvaRo)) {
                if (dialog.ShowDialog(this) == DialogResult.OK) {
                    ApplyMouseOptions();
                    // Mouse options are applied at once, then the mapping file is saved and the
                    // list redrawn.
                    MappingSetsChanged(this, EventArgs.Empty);
                }
            }
        }

        protected void ApplyMouseOptions() {
            MouseAction.SetMouseAccleration(Options.MouseAccelerationFactor);
            MouseAction.SetMouseMaxSpeed(Options.MouseMaxSpeed);
        }

        protected void MappingSetsChanged(object sender, EventArgs e) {
            // The folder may not exist yet on the first save. CreateDirectory does nothing when it
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(MappingsFile));
            AllMappingSets.Save(MappingsFile);
            ShowMappings();
        }

        protected void ShowMappings() {
            // The list is rebuilt in full, so the selection is lost.
            mappingListView.Items.Clear();
            var set = DefaultMappingSet;
            if (set != null)
                mappingListView.Items.AddRange(set.Mappings.Select(m => (ListViewItem)new MappingListViewItem(m)).ToArray());
        }

        protected static AllMappingSets NewMappingSets() {
            var sets = new AllMappingSets();
            // The only set is named Default and made the default.
            sets.AddMappingSet(new MappingSet { Name = "Default" });
            sets.DefaultMappingSet = "Default";
            return sets;
        }

        /// <summary>
        /// Asks for a name, typed or, with choices, picked from them.
        /// </summary>
        protected string Prompt(string label, string[] choices = null) {
            using (var form = new Form { Text = label, ClientSize = new Size(300, 70), FormBorderStyle = FormBorderStyle.FixedDialog }) {
                // With choices, DropDownList allows only a listed name. An empty list gives
                // nothing to pick, and so null.
                var input = choices == null ? new TextBox { Dock = DockStyle.Top } : (Control)new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
                (input as ComboBox)?.Items.AddRange(choices);
                var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(input);
                // Added after the box so that, with both docked to the top, the label sits above
                // it.
                form.Controls.Add(new Label { Text = label, Dock = DockStyle.Top });
                form.Controls.Add(okButton);
                form.AcceptButton = okButton;
                // Closing the dialog, or leaving the text empty, gives null, which callers treat
                // as cancel.
                return form.ShowDialog(this) == DialogResult.OK && input.Text.Length > 0 ? input.Text : null;
            }
        }
    }
}
