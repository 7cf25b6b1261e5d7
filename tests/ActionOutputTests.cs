using System;
using System.IO;
using System.Linq;
using System.Threading;
using ObvaRo.PriroRa.Mappings.Actions;
using ObvaRo.PriroRa.Mappings.Actions.VariableTime;
using Xunit;

namespace ObvaRo.Tests
{
    /// <summary>
    /// Each test runs actions and compares the key and mouse events they log. The first ReadNew
    /// with a count of 0 marks where the later read starts, so lines from earlier tests are not
    /// compared.
    /// </summary>
    public class ActionOutputTests : SimulatedDevicesTest
    {
        [Fact]
        public void KeyActionSendsModifiersAroundTheKey()
        {
            ReadNew(User32Log, 0);
            new KeyAction { Key = KeyAction.VK_CODE.a, KeyModifier_2 = KeyAction.Modifier.CTRL, KeyModifier_3 = KeyAction.Modifier.SHIFT }.DoAction();
            // The modifiers go down before the key and come up after it, and they are released in
            // the order they were pressed, not the reverse. The codes are the Windows virtual
            // keys: left Ctrl 0xA2, left Shift 0xA0 and A 0x41.
            Assert.Equal(new[] { "key 0xA2 down", "key 0xA0 down", "key 0x41 down", "key 0x41 up", "key 0xA2 up", "key 0xA0 up" }, ReadNew(User32Log, 6));
        }

        [Fact]
        public void KeyPressReleaseSendsOneKeyDownPerHold()
        {
            ReadNew(User32Log, 0);
            // With KeyUpTimeout 100, the 300 ms sleeps are long enough for the release to be
            // logged before the check.
            var action = new KeyPressReleaseAction { Key = KeyAction.VK_CODE.UP, KeyUpTimeout = 100 };
            action.DoAction();
            action.DoAction();
            Thread.Sleep(300);
            // In one-shot mode a second call during the same hold sends no second down. There is
            // one up after the timeout.
            Assert.Equal(new[] { "key 0x26 down", "key 0x26 up" }, ReadNew(User32Log, 2));
            action.IsOneShot = false;
            action.DoAction();
            action.DoAction();
            Thread.Sleep(300);
            // When it is not one-shot, every call repeats the down, but the hold still ends with a
            // single up.
            Assert.Equal(new[] { "key 0x26 down", "key 0x26 down", "key 0x26 up" }, ReadNew(User32Log, 3));
        }

        [Fact]
        public void MouseMovesAccelerateUpToTheMaximumAndResetAfterAPause()
        {
            ReadNew(User32Log, 0);
            MouseAction.SetMouseAccleration(100);
            MouseAction.SetMouseMaxSpeed(10);
            var right = new MouseAction { MouseOperation = MouseAction.MouseOps.MOVE_RIGHT };
            right.DoAction();
            right.DoAction();
            right.DoAction();
            Thread.Sleep(500);
            right.DoAction();
            new MouseAction { MouseOperation = MouseAction.MouseOps.LEFT_CLICK }.DoAction();
            // 0x0001 is a relative move, and 0x0002 and 0x0004 are left down and up. Three quick
            // moves step 4, 8 and then 10, capped at the maximum of 10. After the 500 ms pause the
            // next move starts again at 4.
            Assert.Equal(new[] { "mouse 0x0001 4 0", "mouse 0x0001 8 0", "mouse 0x0001 10 0", "mouse 0x0001 4 0", "mouse 0x0002 0 0", "mouse 0x0004 0 0" }, ReadNew(User32Log, 6));

            // A move's own delay stays through another direction, and a click's through another click.
            var edited = new MouseAction { AutoUpdateDelay = true, MouseOperation = MouseAction.MouseOps.MOVE_LEFT, PostActionDelay = 20 };
            edited.MouseOperation = MouseAction.MouseOps.MOVE_UP;
            Assert.Equal(20, edited.PostActionDelay);
            edited.MouseOperation = MouseAction.MouseOps.LEFT_CLICK;
            edited.PostActionDelay = 90;
            edited.MouseOperation = MouseAction.MouseOps.RIGHT_CLICK;
            Assert.Equal(90, edited.PostActionDelay);
            // Going back to a move brings back 20, not the click's 90, so moves and clicks each
            // keep their own delay.
            edited.MouseOperation = MouseAction.MouseOps.MOVE_DOWN;
            Assert.Equal(20, edited.PostActionDelay);
        }

        [Fact]
        public void AudioActionSendsVolumeKeysAndSwitchesItsDelay()
        {
            ReadNew(User32Log, 0);
            var action = new AudioAction { AutoUpdateDelay = true, AudioControlAction = AudioAction.AudioOps.MUTE };
            // A new mute action starts with the mute default.
            Assert.Equal(AudioAction.DEFAULT_MUTE_DELAY, action.PostActionDelay);
            action.DoAction();
            action.PostActionDelay = 700;
            // The 700 set here belongs to mute. Switching to a volume operation gives that
            // operation's own delay of 50.
            action.AudioControlAction = AudioAction.AudioOps.VOL_UP;
            Assert.Equal(50, action.PostActionDelay);
            action.DoAction();
            action.AudioControlAction = AudioAction.AudioOps.MUTE;
            // Switching back to mute brings back the 700 set earlier, not the mute default.
            Assert.Equal(700, action.PostActionDelay);
            // These are the Windows virtual keys for mute (0xAD) and volume up (0xAF), one press
            // and release for each call.
            Assert.Equal(new[] { "key 0xAD down", "key 0xAD up", "key 0xAF down", "key 0xAF up" }, ReadNew(User32Log, 4));

            // A new volume action keeps its delay through up and down, and then mutes with the default.
            var volume = new AudioAction { AutoUpdateDelay = true, AudioControlAction = AudioAction.AudioOps.VOL_UP, PostActionDelay = 300 };
            volume.AudioControlAction = AudioAction.AudioOps.VOL_DOWN;
            Assert.Equal(300, volume.PostActionDelay);
            volume.AudioControlAction = AudioAction.AudioOps.MUTE;
            Assert.Equal(AudioAction.DEFAULT_MUTE_DELAY, volume.PostActionDelay);
        }

        [Fact]
        public void StartExeRunsTheProgramAndOnlyTracesAFailure()
        {
            var file = Path.Combine(Folder, "started.txt");
            // The program is started and not awaited, so the loop below polls for up to 50 × 20 ms
            // = 1 s for the file.
            new StartExeAction("/usr/bin/touch", file).DoAction();
            for (int i = 0; i < 50 && !File.Exists(file); i++)
                Thread.Sleep(20);
            Assert.True(File.Exists(file));
            // A program that does not exist must not throw. The test passes only if this call
            // returns normally.
            new StartExeAction(Path.Combine(Folder, "missing"), "").DoAction();
        }

        [Fact]
        public void ToggleAlternatesItsActions()
        {
            ReadNew(User32Log, 0);
            var toggle = new ToggleAction { Action1 = new KeyAction { Key = KeyAction.VK_CODE.NUM_1 }, Action2 = new KeyAction { Key = KeyAction.VK_CODE.NUM_2 } };
            toggle.DoAction();
            toggle.DoAction();
            toggle.DoAction();
            // Three calls log six lines. Only the downs are kept, and their second word is the key
            // code: 1 (0x31), then 2, then 1 again.
            Assert.Equal(new[] { "0x31", "0x32", "0x31" }, ReadNew(User32Log, 6).Where(l => l.EndsWith("down")).Select(l => l.Split(' ')[1]));
        }

        [Fact]
        public void AcceleratingActionRepeatsFasterWhileHeld()
        {
            ReadNew(User32Log, 0);
            var action = new AcceleratingAction { Action = new KeyAction { Key = KeyAction.VK_CODE.b }, InitialRepeatPeriod = 100, RepeatPeriodReduction = 40, MinimumRepeatPeriod = 50, EndOfButtonPressTimeout = 150 };
            for (int i = 0; i < 8; i++)
            {
                // Eight calls 50 ms apart hold the press for about 400 ms. The final 300 ms sleep
                // is longer than the 150 ms end-of-press timeout.
                action.DoAction();
                Thread.Sleep(50);
            }
            Thread.Sleep(300);
            // Once at once, then after 100, 60, 50, 50... ms until the press ends.
            var presses = ReadNew(User32Log, 2).Count(l => l.EndsWith("down"));
            // The periods run 100, then 100 − 40 = 60, then 50, because 60 − 40 = 20 is raised to
            // the minimum. A press lasting about 550 ms gives around ten downs. The wide range
            // allows for drift in the sleeps and timers.
            Assert.InRange(presses, 6, 16);
        }

        [Fact]
        public void VariableTimePressChoosesThePeriodByItsLength()
        {
            ReadNew(User32Log, 0);
            var action = new VariableTimeAction { EndOfButtonPressTimeout = 100 };
            action.ActionTimePeriods.Add(new ActionTimePeriod { StartTime = 0, EndTime = 250, DoWhilePressed = false, Action = new KeyAction { Key = KeyAction.VK_CODE.s } });
            action.ActionTimePeriods.Add(new ActionTimePeriod { StartTime = 251, EndTime = 5000, DoWhilePressed = false, Action = new KeyAction { Key = KeyAction.VK_CODE.l } });
            // A single call followed by a 400 ms wait (more than the 100 ms timeout) is a
            // near-zero press. It falls in the 0–250 period and sends S (0x53).
            action.DoAction();
            Thread.Sleep(400);
            // Six calls 50 ms apart keep this press going for about 300 ms, past 250. The 251–5000
            // period is chosen and sends L (0x4C).
            for (int i = 0; i < 6; i++)
            {
                action.DoAction();
                Thread.Sleep(50);
            }
            Thread.Sleep(400);
            // DoWhilePressed is false, so each press sends its key once, not repeatedly while
            // held.
            Assert.Equal(new[] { "0x53", "0x4C" }, ReadNew(User32Log, 4).Where(l => l.EndsWith("down")).Select(l => l.Split(' ')[1]));
        }
    }
}
