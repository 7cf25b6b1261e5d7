using System;
using System.ComponentModel;
using System.Threading;
using ObvaRo.AVDeviceMngmt;

namespace ObvaRo.PriroRa.Mappings.Actions
{
    /// <summary>
    /// Simple class to hold information about a key press event.
    /// </summary>
    [DisplayName("Key Press + Release")]
    public class KeyPressReleaseAction : KeyAction
    {
        private readonly TimerCallback timerDelegate;
        private readonly Timer timeoutTimer;
        private bool keyDownSent;

        /// <summary>
        /// Constructor.
        /// </summary>
        public KeyPressReleaseAction()
        { 
            // Each DoAction pushes the release back, so the key stays held while signals keep
            // arriving and is released KeyUpTimeout ms after the last one.
            timerDelegate = new TimerCallback(DoKeyRelease);
            // Timer is not started until a key is sent.
            timeoutTimer = new Timer(timerDelegate, null, Timeout.Infinite, Timeout.Infinite);
            KeyUpTimeout = 150;
            IsOneShot = true;
            keyDownSent = false;
        }

        /// <summary>
        /// The time to wait before transmitting the key up event.
        /// </summary>
        [DisplayName("Key Release Timeout (ms)"), Description("The timeout before the key release event is sent."), Category("Generated Key Press")]
        public int KeyUpTimeout { get; set; }

        /// <summary>
        /// Sets whether the key press is sent just once on first activation,
        /// or multiple times whilst the signal remains present.
        /// </summary>
        [DisplayName("One Shot"), Description("Sets whether the key press event is sent once or repeatedly."), Category("Generated Key Press")]
        public bool IsOneShot { get; set; }

        /// <summary>
        /// Sends the set key presses to the PC with a pause before a following key up event is sent, if required.
        /// </summary>
        public override void DoAction()
        {
            // Set timeout.
            timeoutTimer.Change(KeyUpTimeout, Timeout.Infinite);

            // Send the key down event if we have not transmitted it yet
            // or we are not just sending it once.
            if (!(keyDownSent && IsOneShot))
            {
                
                // In one-shot mode only one key-down is sent per hold; otherwise one is sent for
                // every received signal.
                win32.SendKeyDown((ushort)Key, CreateKeyModifiers());
                keyDownSent = true;

                System.Diagnostics.Trace.WriteLineIf(actionTraceSwitch.TraceInfo, "Sent KEY-DOWN: " + this, actionTraceCategory);
            }
        }

        /// <summary>
        /// Runs on a timer thread; clearing the flag lets the next press send a fresh key-down.
        /// </summary>
        private void DoKeyRelease(object state)
        {
            win32.SendKeyUp((ushort)Key, CreateKeyModifiers());
            keyDownSent = false;

            System.Diagnostics.Trace.WriteLineIf(actionTraceSwitch.TraceInfo, "Sent KEY-UP: " + this, actionTraceCategory);
        }
        
        
        /// <summary>
        /// Creates a pretty, user readable string of this action.
        /// </summary>
        /// <returns>A pretty string string of the action.</returns>
        public override String ToString()
        {
            return String.Format("Key P/R: '{0}' ({1})", Key, KeyModifierString());
        }

        /// <summary>
        /// Overridden Equals method for comparison purposes.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var action = obj as KeyPressReleaseAction;
            if (action == null)
            {
                return false;
            }
            return base.Equals(obj) && KeyUpTimeout == action.KeyUpTimeout && IsOneShot == action.IsOneShot;
        }
    }
}
