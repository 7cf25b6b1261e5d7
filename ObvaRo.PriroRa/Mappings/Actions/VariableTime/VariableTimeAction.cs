/*
 * Runs different sub-actions depending on how long a button is held. Each button-down call to
 * DoAction re-arms a one-shot timer. While calls keep arriving within EndOfButtonPressTimeout, the
 * press counts as continuing. Once they stop, the timer callback measures the time since the first
 * call and fires the matching period's sub-action, and periods marked DoWhilePressed also fire
 * during the press. The start time and running flag are shared between DoAction and the timer
 * callback, which runs on a thread-pool thread, and CheckData rejects overlapping period lists.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Threading;

namespace ObvaRo.PriroRa.Mappings.Actions.VariableTime
{
    [DisplayName("Variable Time")]
    public class VariableTimeAction : Action
    {
        public VariableTimeAction()
        {
            timerDelegate = new TimerCallback(DoActionOnTimeout);
            // Both the due time and the period are infinite, so the timer stays idle until the
            // first DoAction call arms it.
            timeoutTimer = new Timer(timerDelegate, null, Timeout.Infinite, Timeout.Infinite);
            actionTimePeriodCollection = new ActionTimePeriodCollection();
            actionTimePeriodCollection.RefreshPropertyGrid += HandleRefreshPropertyGrid;
            EndOfButtonPressTimeout = 100;
        }

        [DisplayName("End of Button Press Timeout")]
        [Description("The time period used to detect the end of the button press (ms).")]
        [Category("Variable Time Action")]
        public int EndOfButtonPressTimeout { get; set; }

        [TypeConverter(typeof(ActionTimePeriodCollectionConverter))]
        [DisplayName("Time Periods for Actions")]
        [Description("The different button press time periods (ms) to initiate different actions.")]
        [Category("Variable Time Action")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public ActionTimePeriodCollection ActionTimePeriods
        {
            get { return actionTimePeriodCollection; }
            set
            {
                if (actionTimePeriodCollection == value)
                {
                    return;
                }
                if (actionTimePeriodCollection != null)
                {
                    // Detaching from the old collection stops its refresh events from reaching
                    // this action once it has been replaced.
                    actionTimePeriodCollection.RefreshPropertyGrid -= HandleRefreshPropertyGrid;
                }
                actionTimePeriodCollection = value;
                actionTimePeriodCollection.RefreshPropertyGrid += HandleRefreshPropertyGrid;
            }
        }

        private DateTime timerStartTime;

        private bool timerRunning;

        private readonly TimerCallback timerDelegate;

        private readonly Timer timeoutTimer;

        private ActionTimePeriodCollection actionTimePeriodCollection;

        /// <summary>
        /// This is initiated on a button down event.
        /// </summary>
        public override void DoAction()
        {
            // Every call pushes the deadline out again, so the timeout callback fires only after
            // no call has arrived for EndOfButtonPressTimeout ms. The infinite period keeps the
            // timer one-shot.
            timeoutTimer.Change(EndOfButtonPressTimeout, Timeout.Infinite);
            // Only the first call of a press records the start time and calls ResetOneShot, so
            // later calls in the same press measure from the press start.
            if (!timerRunning)
            {
                timerStartTime = DateTime.Now;
                timerRunning = true;
                actionTimePeriodCollection.ResetOneShot();
            }
            double time = (DateTime.Now - timerStartTime).TotalMilliseconds;
            // Both bounds are inclusive and the first matching period in collection order wins. A
            // time that falls in no period does nothing.
            ActionTimePeriod period = actionTimePeriodCollection.FirstOrDefault(a => (a.StartTime <= time) && (a.EndTime >= time));
            if ((period != null) && period.DoWhilePressed)
            {
                period.DoSubAction();
            }
        }

        private void DoActionOnTimeout(object state)
        {
            timerRunning = false;
            // The measured time includes the trailing timeout: a press whose last call came at 300
            // ms, with a 100 ms timeout, is measured at about 400 ms.
            double time = (DateTime.Now - timerStartTime).TotalMilliseconds;
            ActionTimePeriod period = actionTimePeriodCollection.FirstOrDefault(a => (a.StartTime <= time) && (a.EndTime >= time));
            if (period != null)
            {
                period.DoSubAction();
            }
        }

        public override string GetActionText()
        {
            // Exactly one period gets the singular text, while zero periods gives "0 Actions".
            if (actionTimePeriodCollection.Count == 1)
            {
                return "1 Action";
            }
            return string.Format("{0} Actions", actionTimePeriodCollection.Count);
        }

        public override Action Clone()
        {
            // Assigning the cloned collection through the setter subscribes the copy's refresh
            // event to the new action.
            return new VariableTimeAction
            {
                AutoRepeatAction = AutoRepeatAction,
                AutoUpdateDelay = AutoUpdateDelay,
                PostActionDelay = PostActionDelay,
                EndOfButtonPressTimeout = EndOfButtonPressTimeout,
                ActionTimePeriods = (ActionTimePeriodCollection) ActionTimePeriods.Clone(),
            };
        }

        public override bool Equals(object obj)
        {
            VariableTimeAction ca = obj as VariableTimeAction;
            if (ca == null)
            {
                return false;
            }
            // The time-period collections are compared with their own ==, which compares their
            // periods in order.
            return (base.Equals(obj) && EndOfButtonPressTimeout == ca.EndOfButtonPressTimeout &&
                    ActionTimePeriods == ca.ActionTimePeriods);
        }

        public static void CheckData(VariableTimeAction action)
        {
            // Strict comparisons let periods share an edge. For example, 0–100 and 100–200 pass
            // the check, even though a time of exactly 100 matches both and the first one listed
            // wins. Two identical periods overlap.
            Func<ActionTimePeriod, ActionTimePeriod, bool> isOverlapping =
                (period1, period2) =>
                    (period1.StartTime > period2.StartTime) && (period1.StartTime < period2.EndTime) ||
                    ((period1.EndTime > period2.StartTime) && (period1.EndTime < period2.EndTime)) ||
                    ((period1.StartTime == period2.StartTime) && (period1.EndTime == period2.EndTime));

            // Check for overlaps.
            ActionTimePeriodCollection col = action.ActionTimePeriods;
            // Each unordered pair is checked in both orders, which catches containment: 0–300
            // against 100–200 fails every clause one way, but 100–200 against 0–300 matches the
            // first clause. Empty or single-period lists pass without a check.
            for (int i = 0; i < col.Count; i++)
            {
                for (int j = i + 1; j < col.Count; j++)
                {
                    if (isOverlapping(col[i], col[j]) || isOverlapping(col[j], col[i]))
                    {
                        // The message gives the zero-based indices of the first overlapping pair
                        // found.
                        throw new Exception(string.Format("Time periods {0} and {1} overlap.", i, j));
                    }
                }
            }
        }
    }
}
