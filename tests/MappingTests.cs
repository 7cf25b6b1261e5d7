using System;
using System.IO;
using System.Linq;
using ObvaRo.AVDeviceMngmt;
using ObvaRo.AVDeviceMngmt.Decode.Decoders.XMP1;
using ObvaRo.IR;
using ObvaRo.PriroRa.Mappings;
using ObvaRo.PriroRa.Mappings.Actions;
using ObvaRo.PriroRa.Mappings.Actions.VariableTime;
using Xunit;
using Action = ObvaRo.PriroRa.Mappings.Actions.Action;

namespace ObvaRo.Tests
{
    public class MappingTests : SimulatedDevicesTest
    {
        private static ModulatedSignal Signal(string name, params byte[] data)
        {
            return new ModulatedSignal { Name = name, SigData = data };
        }

        private static Mapping Learnt(MappingSet set, string remote, string button, Action action, params byte[] data)
        {
            // The signal is stored under the remote with the button's name, and the mapping refers
            // to that same button.
            set.AddSignal(remote, Signal(button, data));
            var mapping = new Mapping { RemoteName = remote, RemoteButton = button, Action = action };
            set.AddMapping(mapping);
            return mapping;
        }

        [Fact]
        public void MappingSetsAreAddedRenamedDeletedAndReportChanges()
        {
            var all = new AllMappingSets();
            int changes = 0;
            all.DataChanged += (s, e) => changes++;
            var tv = new MappingSet { Name = "TV" };
            all.AddMappingSet(tv);
            all.AddMappingSet(new MappingSet { Name = "Radio" });
            Assert.Throws<MappingSetExistsException>(() => all.AddMappingSet(new MappingSet { Name = "TV" }));
            all.DefaultMappingSet = "TV";
            // Reset after setup, so only the signal added to a set held by "all" is counted.
            changes = 0;
            tv.AddSignal("remote", Signal("a", 1));
            Assert.Equal(1, changes);
            all.ChangeName("TV", "Telly");
            // Renaming keeps the same object.
            Assert.Same(tv, all.GetMappingSet("Telly"));
            Assert.False(all.ContainsName("TV"));
            all.DeleteMappingSet("Radio");
            Assert.Equal(new[] { "Telly" }, all.MappingSets.Select(s => s.Name));
        }

        [Fact]
        public void RenameOntoATakenNameKeepsTheSet()
        {
            var all = new AllMappingSets();
            all.AddMappingSet(new MappingSet { Name = "A" });
            all.AddMappingSet(new MappingSet { Name = "B" });
            Assert.Throws<MappingSetExistsException>(() => all.ChangeName("A", "B"));
            // Sorted because this test does not fix the order of the sets.
            Assert.Equal(new[] { "A", "B" }, all.MappingSets.Select(s => s.Name).OrderBy(n => n));
        }

        [Fact]
        public void MappingsAreAddedInsertedReplacedAndRemovedWithTheirSignal()
        {
            var set = new MappingSet();
            var first = Learnt(set, "TV", "Power", new KeyAction(), 1, 2);
            Assert.True(set.CheckForSignal("TV", Signal("Power")));
            // The check is by button name; neither signal carries data.
            Assert.False(set.CheckForSignal("TV", Signal("Mute")));
            Assert.Equal(new byte[] { 1, 2 }, ((ModulatedSignal)set.GetMappedSignal(first)).SigData);
            var second = Learnt(set, "TV", "Mute", new AudioAction(), 3);
            var inserted = new Mapping { RemoteName = "TV", RemoteButton = "Up", Action = new MouseAction() };
            set.InsertMapping(0, inserted);
            var replacement = new Mapping { RemoteName = "TV", RemoteButton = "Power", Action = new StartExeAction() };
            set.ReplaceMapping(first, replacement);
            // Insert at 0 goes first, and the replacement takes the position of the mapping it
            // replaces.
            Assert.Equal(new[] { inserted, replacement, second }, set.Mappings);
            set.RemoveMapping(second);
            // Removing a mapping also removes its learnt signal.
            Assert.Null(set.SignalDB.GetAVDevice("TV").GetSignal("Mute"));
            Assert.Equal(2, set.Mappings.Length);
        }

        [Fact]
        public void ConflictingXmp1AndNamedMappingsAreRefused()
        {
            var set = new MappingSet();
            set.AddMapping(new XMP1Mapping(3, 12, XMP1SignalKey.KeyModifier.NONE) { Action = new KeyAction() });
            // The same remote number and key with another modifier is a different mapping.
            set.AddMapping(new XMP1Mapping(3, 12, XMP1SignalKey.KeyModifier.SHIFT) { Action = new KeyAction() });
            var xmp = Assert.Throws<Exception>(() => set.AddMapping(new XMP1Mapping(3, 12, XMP1SignalKey.KeyModifier.SHIFT) { Action = new KeyAction() }));
            // The wording and spacing must match exactly.
            Assert.Equal("An XMP-1 mapping with registration (remote) number '3' , key data '12'  and key modifiers 'SHIFT' already exists in the mapping set.", xmp.Message);
            Assert.Throws<Exception>(() => set.InsertMapping(0, new XMP1Mapping(3, 12, XMP1SignalKey.KeyModifier.SHIFT) { Action = new KeyAction() }));
            // Replacing the NONE mapping with SHIFT is refused because SHIFT already exists.
            Assert.Throws<Exception>(() => set.ReplaceMapping(set.Mappings[0], new XMP1Mapping(3, 12, XMP1SignalKey.KeyModifier.SHIFT) { Action = new KeyAction() }));
            Assert.NotNull(set.GetMappingAction(new XMP1SignalKey(3, 12, XMP1SignalKey.KeyModifier.SHIFT)));
            set.AddMapping(new NamedSignalDecoderMapping { RemoteName = "GuestTek", RemoteButton = "OK", Action = new KeyAction() });
            var named = Assert.Throws<Exception>(() => set.AddMapping(new NamedSignalDecoderMapping { RemoteName = "GuestTek", RemoteButton = "OK", Action = new MouseAction() }));
            Assert.Equal("An mapping for this remote already exists for the key 'OK'.", named.Message);
            // Two XMP-1 mappings and one named mapping; the refused ones were never added.
            Assert.Equal(3, set.Mappings.Length);
        }

        [Fact]
        public void LookupFindsTheActionOfSignalXmp1AndNamedKeysAndFollowsChanges()
        {
            var set = new MappingSet();
            var key = new KeyAction { Key = KeyAction.VK_CODE.a };
            // Mappings without a learnt signal, which the lookups below must pass over.
            set.AddMapping(new Mapping { RemoteName = "VCR", RemoteButton = "Play", Action = new KeyAction() });
            set.AddMapping(new Mapping { RemoteName = "VCR", RemoteButton = "Stop", Action = new KeyAction() });
            Learnt(set, "TV", "Power", key, 5, 6);
            var xmpAction = new MouseAction();
            set.AddMapping(new XMP1Mapping(2, 40, XMP1SignalKey.KeyModifier.CTRL) { Action = xmpAction });
            var namedAction = new AudioAction();
            set.AddMapping(new NamedSignalDecoderMapping { RemoteName = "GuestTek", RemoteButton = "Vol", Action = namedAction });

            Assert.Same(key, set.GetMappingAction(set.SignalDB.DecodeSignal(Signal(null, 5, 6))));
            Assert.Same(xmpAction, set.GetMappingAction(new XMP1SignalKey(2, 40, XMP1SignalKey.KeyModifier.CTRL)));
            Assert.Same(namedAction, set.GetMappingAction(new NamedSignalKey("GuestTek", "Vol")));
            Assert.Null(set.GetMappingAction(new NamedSignalKey("GuestTek", "Other")));

            var other = new StartExeAction();
            Learnt(set, "TV", "Mute", other, 7);
            Assert.Same(other, set.GetMappingAction(set.SignalDB.DecodeSignal(Signal(null, 7))));
            // Setting the Mappings array directly must also update the lookup.
            set.Mappings = set.Mappings.Where(m => m.Action != other).ToArray();
            Assert.Null(set.GetMappingAction(set.SignalDB.DecodeSignal(Signal(null, 7))));
        }

        [Fact]
        public void MacrosAreAddedRenamedAndKeptWhileUsed()
        {
            var all = new AllMappingSets();
            var set = new MappingSet { Name = "Set" };
            all.AddMappingSet(set);
            var macro = new Macro.Macro { Name = "Lights" };
            all.AddMacro(macro);
            // Macro names are compared without regard to case.
            Assert.Throws<Exception>(() => all.AddMacro(new Macro.Macro { Name = "LIGHTS" }));
            Assert.Same(macro, all.GetMacro("lights"));
            var action = new MacroOutputAction { MacroName = "Lights" };
            set.AddMapping(new Mapping { RemoteName = "TV", RemoteButton = "1", Action = action });
            // A macro that an action still names cannot be removed.
            Assert.Throws<Exception>(() => all.RemoveMacro(macro));
            // Renaming updates both the macro and every action that names it.
            all.UpdateMacroRef("Lights", "Lamps");
            Assert.Equal("Lamps", action.MacroName);
            Assert.Same(macro, all.GetMacro("Lamps"));
            set.RemoveMapping(set.Mappings[0]);
            all.RemoveMacro(macro);
            Assert.Null(all.GetMacro("Lamps"));
        }

        [Fact]
        public void EveryActionKindSurvivesTheSavedFile()
        {
            var all = new AllMappingSets();
            var set = new MappingSet { Name = "Set", Application = "TV" };
            all.AddMappingSet(set);
            all.DefaultMappingSet = "Set";
            all.AddMacro(new Macro.Macro { Name = "M", Signals = { Signal("s", 1, 2) } });
            var period = new ActionTimePeriod { StartTime = 10, EndTime = 90, IsOneShot = false, Action = new AudioAction { AudioControlAction = AudioAction.AudioOps.MUTE } };
            var variable = new VariableTimeAction { EndOfButtonPressTimeout = 70 };
            variable.ActionTimePeriods.Add(period);
            Action[] actions =
            {
                new KeyAction { Key = KeyAction.VK_CODE.F5, KeyModifier = KeyAction.Modifier.ALT, PostActionDelay = 5 },
                new KeyPressReleaseAction { Key = KeyAction.VK_CODE.UP, KeyUpTimeout = 80, IsOneShot = false },
                new MouseAction { MouseOperation = MouseAction.MouseOps.RIGHT_CLICK, AutoRepeatAction = true },
                new AudioAction { AudioControlAction = AudioAction.AudioOps.VOL_DOWN },
                new MacroOutputAction { MacroName = "M" },
                new StartExeAction("prog", "-x"),
                new ToggleAction { Action1 = new KeyAction { Key = KeyAction.VK_CODE.a }, Action2 = new MouseAction { MouseOperation = MouseAction.MouseOps.MOVE_UP } },
                new AcceleratingAction { Action = new KeyAction { Key = KeyAction.VK_CODE.b }, MinimumRepeatPeriod = 30 },
                variable,
            };
            for (int i = 0; i < actions.Length; i++)
                Learnt(set, "TV", "B" + i, actions[i], (byte)i);
            // An action made as the editor makes it keeps the delay given to it, not its kind's default.
            Learnt(set, "TV", "Edited", new MouseAction { AutoUpdateDelay = true, MouseOperation = MouseAction.MouseOps.MOVE_UP, PostActionDelay = 20 }, 0x7F);
            set.AddMapping(new XMP1Mapping(1, 2, XMP1SignalKey.KeyModifier.ALT) { Action = new KeyAction() });

            var file = Path.Combine(Folder, "mappings.xml");
            all.Save(file);
            var loaded = AllMappingSets.Load(file);

            var back = loaded.GetMappingSet("Set");
            Assert.Equal("Set", loaded.DefaultMappingSet);
            Assert.Equal("TV", back.Application);
            // Compared by value, since the loaded actions are new objects.
            Assert.Equal(actions, back.Mappings.Take(actions.Length).Select(m => m.Action));
            Assert.Equal(20, back.Mappings[actions.Length].Action.PostActionDelay);
            // XMP-1 mappings show the key data and the modifier as the button text.
            Assert.Equal("2 <ALT>", back.Mappings.Last().RemoteButton);
            Assert.Equal(new byte[] { 1, 2 }, ((ModulatedSignal)loaded.GetMacro("M").Signals[0]).SigData);
            // Index 3 is the AudioAction learnt with byte 3, so decoding works on the loaded
            // signal data.
            Assert.Same(back.Mappings[3].Action, back.GetMappingAction(back.SignalDB.DecodeSignal(Signal(null, 3))));
        }

        [Fact]
        public void KeyModifiersArePackedWithoutRepeats()
        {
            // Only the third modifier slot is set, yet KeyModifier reports it.
            var action = new KeyAction { KeyModifier_3 = KeyAction.Modifier.CTRL };
            Assert.Equal(KeyAction.Modifier.CTRL, action.KeyModifier);
            action.KeyModifier_2 = KeyAction.Modifier.CTRL;
            // A modifier set in two slots is listed once.
            Assert.Equal("CTRL", action.KeyModifierString());
            action.KeyModifier_3 = KeyAction.Modifier.SHIFT;
            Assert.Equal("CTRL+SHIFT", action.KeyModifierString());
            Assert.Equal("NONE", new KeyAction().KeyModifierString());
        }

        [Fact]
        public void TimePeriodsRefuseBadBoundsAndOverlaps()
        {
            // A negative start and an end before the start are refused; a null end is allowed.
            Assert.Throws<Exception>(() => ActionTimePeriod.CheckValues(-1, null));
            Assert.Throws<Exception>(() => ActionTimePeriod.CheckValues(20, 10));
            ActionTimePeriod.CheckValues(20, null);
            var period = new ActionTimePeriod { EndTime = 50 };
            Assert.Throws<Exception>(() => period.StartTime = 60);
            // A refused start leaves the previous value, 0.
            Assert.Equal(0, period.StartTime);

            var action = new VariableTimeAction();
            action.ActionTimePeriods.Add(new ActionTimePeriod { StartTime = 0, EndTime = 100 });
            // Periods that only touch (0-100 and 100-200) do not overlap.
            action.ActionTimePeriods.Add(new ActionTimePeriod { StartTime = 100, EndTime = 200 });
            VariableTimeAction.CheckData(action);
            action.ActionTimePeriods.Add(new ActionTimePeriod { StartTime = 150, EndTime = 300 });
            // The indices are zero-based: 150-300 overlaps the second period.
            Assert.Equal("Time periods 1 and 2 overlap.", Assert.Throws<Exception>(() => VariableTimeAction.CheckData(action)).Message);
        }

        [Fact]
        public void CloneCopiesSubActionsDeeply()
        {
            var toggle = new ToggleAction { Action1 = new KeyAction { Key = KeyAction.VK_CODE.a }, PostActionDelay = 20 };
            var copy = (ToggleAction)toggle.Clone();
            // Equal by value, while the sub-action is a separate object.
            Assert.Equal(toggle, copy);
            Assert.NotSame(toggle.Action1, copy.Action1);
            ((KeyAction)copy.Action1).Key = KeyAction.VK_CODE.b;
            Assert.Equal(KeyAction.VK_CODE.a, ((KeyAction)toggle.Action1).Key);
            var mapping = new XMP1Mapping(1, 300, XMP1SignalKey.KeyModifier.NONE) { Action = toggle };
            var mappingCopy = (XMP1Mapping)mapping.Clone();
            // Key data 300 reads back as 255, the largest byte value.
            Assert.Equal(255, mappingCopy.KeyData);
            Assert.NotSame(toggle, mappingCopy.Action);
        }
    }
}
