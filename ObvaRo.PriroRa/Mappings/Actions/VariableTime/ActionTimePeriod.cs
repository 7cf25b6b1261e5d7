using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace ObvaRo.PriroRa.Mappings.Actions.VariableTime
{
    [TypeConverter(typeof(ActionTimePeriodConverter))]
    public class ActionTimePeriod : ICloneable
    {
        /// <summary>
        /// New periods fire while pressed and only once until re-armed.
        /// </summary>
        public ActionTimePeriod()
        {
            DoWhilePressed = true;
            IsOneShot = true;
        }

        /// <summary>
        /// Called to cause the oneshot action to be able to be performed again for this time period.
        /// </summary>
        public void ResetOneShot()
        {
            oneShotHappened = false;
        }


        /// <summary>
        /// Null means the bound has never been set. The getters report an unset bound as 0.
        /// </summary>
        private int? startTime = null;
        private int? endTime = null;
        private bool oneShotHappened = false;


        #region Properties

        [DisplayName("Shortest Length (ms)")]
        [Description("The shortest button press length (ms) that will cause this action.")]
        [Category("Variable Time Action Setup")]
        public int StartTime
        {
            get { return startTime.HasValue ? startTime.Value : 0; }
            set
            {
                // An unset bound does not equal 0, so assigning 0 to a new instance still runs the
                // check and stores the value.
                if (startTime == value) return;
                // The check runs before storing, so a rejected value leaves the old bound in
                // place.
                CheckValues(value, endTime);
                startTime = value;
            }
        }

        [DisplayName("Longest Length (ms)")]
        [Description("The longest button press length (ms) that will cause this action.")]
        [Category("Variable Time Action Setup")]
        public int EndTime
        {
            get { return endTime.HasValue ? endTime.Value : 0; }
            set
            {
                if (endTime == value) return;
                CheckValues(startTime, value);
                endTime = value;
            }
        }

        /// <summary>
        /// Set to true to cause the action to be performed while the remote control button or ObvaRo transmitter macro is pressed, otherwise,
        /// will happen on release.
        /// </summary>
        [DisplayName("Execute While Pressed")]
        [Description("Execute the action while the remote control button is pressed rather than on release.")]
        [Category("Variable Time Action Setup")]
        public bool DoWhilePressed { get; set; } 

        /// <summary>
        /// If true, do the action once where the show time is reached, otherwise execute the action repeatedly while the play time is reached.
        /// </summary>
        [DisplayName("Perform Action Once")]
        [Description("Only execute the action once for the given time period.")]
        [Category("Variable Time Action Setup")]
        public bool IsOneShot { get; set; }

        /// <summary>
        /// The action that will be performed when the variable time button press length is within the start and end times.
        /// </summary>
        [Editor(typeof(MappingActionEditor), typeof(UITypeEditor))]
        [DisplayName("Action")]
        [Description("The action to be performed when the button press is between the two given lengths.")]
        [Category("Variable Time Action Setup")]
        public Action Action { get; set; }

        #endregion


        /// <summary>
        /// Check that the given values for a variable time action are OK.
        /// </summary>
        /// <param name="startTime">The shortest button length to cause the action to be performed, null to ignore.</param>
        /// <param name="endTime">The longest button length to cause the action to be performed, null to ignore.</param>
        public static void CheckValues(int? startTime, int? endTime)
        {
            // Lifted comparisons with null are false, so an unset bound passes these checks.
            if (startTime < 0) throw new Exception("The shortest length value cannot be less than 0.");
            if (endTime < 0) throw new Exception("The longest length value cannot be less than 0.");

            // only check if both are specified and correct
            if(startTime.HasValue && endTime.HasValue)
                if (startTime > endTime) throw new Exception("The shortest length can't be greater than the longest length.");
        }

        public void DoSubAction()
        {
            // The flag is set only after an action actually runs, so a null Action does not use up
            // the single firing.
            if(IsOneShot && oneShotHappened)
                return;

            if (Action != null)
            {
                Action.DoAction();
                oneShotHappened = true;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} to {1} ms -> {2}", StartTime, EndTime, Action);
        }


        #region ICloneable

        public object Clone()
        {
            // EndTime is assigned before StartTime so the ordering check sees both values. Unset
            // bounds are copied as 0. The one-shot flag is not copied, so the copy starts
            // re-armed.
            return new ActionTimePeriod
            {
                Action = Action == null ? null : Action.Clone(),
                EndTime = this.EndTime,
                StartTime = this.StartTime,
                DoWhilePressed = this.DoWhilePressed,
                IsOneShot = IsOneShot
            };
        }

        #endregion

        #region Equals & ==

        public override bool Equals(object obj)
        {
            ActionTimePeriod other = obj as ActionTimePeriod;
            if (other == null) return false;
            // Times are compared through the getters, so an unset bound and 0 count as equal.
            return Action == other.Action && StartTime == other.StartTime && EndTime == other.EndTime && DoWhilePressed == other.DoWhilePressed && IsOneShot == other.IsOneShot;
        }

        public static bool operator ==(ActionTimePeriod a, ActionTimePeriod b)
        {
            if (ReferenceEquals(a, b)) return true;
            // The casts to object avoid calling this operator again.
            if (((object)a == null) || ((object)b == null)) return false;
            return a.Equals(b);
        }

        public static bool operator !=(ActionTimePeriod a, ActionTimePeriod b)
        {
            return !(a == b);
        }
        #endregion
    }
}
