using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Threading;

namespace ObvaRo.PriroRa.Mappings.Actions
{
    /// <summary>
    /// A simple AcceleratingAction class to gradually increase the repeat speed
    /// of an action such as a volume up.
    /// </summary>
    [DisplayName("Accelerating Action")]
    public class AcceleratingAction : Action
    {
        /// <summary>
        /// Two one-shot timers: the repeat timer re-arms itself with a shrinking period, and the
        /// timeout timer is pushed back on each press until presses stop.
        /// </summary>
        private readonly TimerCallback timeoutDelegate;
        private readonly Timer timeoutTimer;
        private readonly TimerCallback repeatDelegate;
        private readonly Timer repeatTimer;
        /// <summary>
        /// Guards the running flag and period, which timer callbacks and DoAction touch from
        /// different threads.
        /// </summary>
        private object actionLock = new object();

        private int repeatPeriod;

        private bool repeatTimerRunning;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AcceleratingAction()
        {
            // Default values.
            InitialRepeatPeriod = 250;
            // With these defaults the gaps run 250, 230, 210 ms and so on down to a floor of 50
            // ms, and 100 ms without a press ends the hold.
            MinimumRepeatPeriod = 50;
            RepeatPeriodReduction = 20;
            EndOfButtonPressTimeout = 100;

            // Set up the timers
            timeoutDelegate = new TimerCallback(DoActionOnTimeout);
            timeoutTimer = new Timer(timeoutDelegate, null, Timeout.Infinite, Timeout.Infinite);
            repeatDelegate = new TimerCallback(DoRepeat);
            repeatTimer = new Timer(repeatDelegate, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// The initial action repeat period.
        /// </summary>
        [DisplayName("Initial Repeat Period"), Description("The initial action repeat period (ms)."), Category("Accelerating Action"), RefreshProperties(RefreshProperties.Repaint)]
        public int InitialRepeatPeriod { get; set; }

        /// <summary>
        /// Sets the minimum action repeat period.
        /// </summary>
        [DisplayName("Minimum Repeat Period"), Description("The minimum action repeat period (ms) once acceleration is complete."), Category("Accelerating Action"), RefreshProperties(RefreshProperties.Repaint)]
        public int MinimumRepeatPeriod { get; set; }

        /// <summary>
        /// Sets the amount by which the repeat period is reduced.
        /// </summary>
        [DisplayName("Repeat Period Reduction"), Description("The amount the repeat period is reduced each time the action is sent (ms)."), Category("Accelerating Action"), RefreshProperties(RefreshProperties.Repaint)]
        public int RepeatPeriodReduction { get; set; }

        /// <summary>
        /// The period from the last detected button press to declare the end of button press.
        /// </summary>
        [DisplayName("End of Button Press Timeout"), Description("The time period used to detect the end of the button press (ms)."), Category("Accelerating Action")]
        public int EndOfButtonPressTimeout { get; set; }

        /// <summary>
        /// The action to take place.
        /// </summary>
        [Editor(typeof (MappingActionEditor), typeof (UITypeEditor)), DisplayName("Action"), Description("The action to take place."), Category("Accelerating Action")]
        public Action Action { get; set; }

        /// <summary>
        /// Starts checking for the key release timeout.
        /// </summary>
        public override void DoAction()
        {
            // Only the first press of a hold arms the repeat timer and fires the action; later
            // presses only extend the timeout.
            lock (actionLock)
            {
                if (!repeatTimerRunning)
                {
                    // Start repeat timer.
                    repeatPeriod = InitialRepeatPeriod;
                    // The first repeat comes one full initial period after the immediate action.
                    repeatTimer.Change(repeatPeriod, Timeout.Infinite);
                    repeatTimerRunning = true;

                    // Do the action once on button press to show responsiveness first time round.
                    if (Action != null)
                    {
                        Action.DoAction();
                    }

                }
                // Time out timer.
                timeoutTimer.Change(EndOfButtonPressTimeout, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Repeat the action.
        /// </summary>
        /// <param name="state"></param>
        public void DoRepeat(Object state)
        {
            lock (actionLock)
            {
                if (!repeatTimerRunning)
                {
                    return;
                }

                // Example: 70 minus 20 gives 50; 60 minus 20 gives 40, which is clamped up to the
                // 50 ms minimum.
                if (repeatPeriod > MinimumRepeatPeriod)
                {
                    repeatPeriod = repeatPeriod - RepeatPeriodReduction;
                    if (repeatPeriod < MinimumRepeatPeriod)
                    {
                        repeatPeriod = MinimumRepeatPeriod;
                    }

                }
                repeatTimer.Change(repeatPeriod, Timeout.Infinite);
            }
            // The sub-action runs outside the lock so a slow action cannot block DoAction or the
            // timeout from changing state.
            if (Action != null)
            {
                Action.DoAction();
            }
        }

        /// <summary>
        /// Handles timeout.
        /// </summary>
        /// <param name="state"></param>
        public void DoActionOnTimeout(Object state)
        {
            // Clearing the flag also stops an already-queued DoRepeat, which returns early once it
            // sees the flag false.
            lock (actionLock)
            {
                // Stop repeat timer.
                repeatTimer.Change(Timeout.Infinite, Timeout.Infinite);
                repeatTimerRunning = false;
            }
        }

        protected void SetSubActionCommonProps()
        {
            if (Action != null)
            {
                Action.AutoRepeatAction = AutoRepeatAction;
                Action.PostActionDelay = PostActionDelay;
            }
        }

        /// <summary>
        /// Returns a short description of the action suitable for use as the described object.
        /// </summary>
        /// <returns></returns>
        public override string GetActionText() { return ToString(); }

        /// <summary>
        /// Returns a description of the action being accelerated.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            Func<Action, string> actionToStr = (a) => a == null ? "None" : a.ToString();
            return string.Format("Accel: [{0}]", actionToStr(Action));
        }

        /// <summary>
        /// Overridden Equals method for comparison purposes.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var action = obj as AcceleratingAction;
            if (action == null)
            {
                return false;
            }
            // Sub-actions are compared with ==, which compares their settings.
            return base.Equals(obj) && Action == action.Action
                && InitialRepeatPeriod == action.InitialRepeatPeriod
                && MinimumRepeatPeriod == action.MinimumRepeatPeriod
                && RepeatPeriodReduction == action.RepeatPeriodReduction
                && EndOfButtonPressTimeout == action.EndOfButtonPressTimeout;
        }
        
    }
}
