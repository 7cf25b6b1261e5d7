using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace ObvaRo.PriroRa.Mappings.Actions
{
    /// <summary>
    /// Switches between two actions each time the signal is detected.
    /// An example may be a volume up / down control or between a power off
    /// or power on action.
    /// </summary>
    [DisplayName("Toggle Action")]
    public class ToggleAction : Action
    {
        /// <summary>
        /// Flag set when the previous action occurred.
        /// </summary>
        private bool otherAction;

        /// <summary>
        /// Internal flag to remember whether actions repeat.
        /// </summary>
        private bool autoRepeat;

        /// <summary>
        /// Action when signal is detected for first and every odd time.
        /// </summary>
        private Action action1; 

        /// <summary>
        /// Action when signal is detected for second and every even time.
        /// </summary>
        private Action action2;

        /// <summary>
        /// Helper function to propagate settings downwards.
        /// </summary>
        protected void SetSubActionCommonProps()
        {
            // Both sub-actions take this action's repeat and delay settings, so they behave the
            // same whichever one runs.
            if (Action1 != null)
            {
                Action1.AutoRepeatAction = AutoRepeatAction;
                Action1.PostActionDelay = PostActionDelay;
            }
            if (Action2 != null)
            {
                Action2.AutoRepeatAction = AutoRepeatAction;
                Action2.PostActionDelay = PostActionDelay;
            }
        }

        /// <summary>
        /// Get/Set Action when signal is detected for a first and every odd time.
        /// </summary>
        [Editor(typeof(MappingActionEditor), typeof(UITypeEditor)), DisplayName("Action 1"), Description("The action to take place the first time and every other time."), Category("Toggle Actions")]
        public Action Action1
        {
            get { return action1; }
            set
            {
                // Reassigning the same action skips propagation, so settings are pushed down only
                // when the reference changes.
                if (action1 == value) return;
                action1 = value;
                // Propagate down
                SetSubActionCommonProps();
            }
        }

        /// <summary>
        /// Get/Set Action when signal is detected for a second and every even time.
        /// </summary>
        [Editor(typeof(MappingActionEditor), typeof(UITypeEditor)), DisplayName("Action 2"), Description("The action to take place the second time and every other time."), Category("Toggle Actions")]
        public Action Action2
        {
            get { return action2; }
            set
            {
                if (action2 == value) return;
                action2 = value;
                // Propagate down
                SetSubActionCommonProps();
            }
        }

        /// <summary>
        /// Sets whether the action is continually sent whilst 
        /// the key press signal is present. Overridden so
        /// that the setting is propagated down to the actions
        /// being toggled.
        /// </summary>
        public new bool AutoRepeatAction
        {
            // This hides the base property, so code holding the object as Action reads and writes
            // the base value, not this one, and nothing is propagated then.
            get { return autoRepeat; }
            set
            {
                if (autoRepeat == value) return;
                autoRepeat = value;
                // Propagate down
                SetSubActionCommonProps();
            }
        }

        /// <summary>
        /// Sets the size of the delay applied after the Do Action has been complete.
        /// </summary>
        new public int PostActionDelay
        {
            // Also hides the base property but keeps the base field, so both views share the
            // stored delay; only this setter pushes it down.
            get
            {
                return postActionDelay;
            }
            set
            {
                if (postActionDelay == value) return;
                postActionDelay = value;
            // Propagate down
            SetSubActionCommonProps();
            }
        }

        /// <summary>
        /// Performs the appropriate action (Action1 or Action2) by calling the
        /// 'owning action's' DoAction method.
        /// </summary>
        public override void DoAction()
        {
            // The toggle flips even when the chosen action is null, so a missing action still uses
            // up its turn.
            if (otherAction)
            {
                if (Action2 != null) Action2.DoAction();
            }
            else
            {
                if (Action1 != null) Action1.DoAction();
            }

            // Switch to other action for next time.
            otherAction = !otherAction;
        }
        
        /// <summary>
        /// Returns a short description of the action suitable for use as the described object.
        /// </summary>
        /// <returns></returns>
        public override string GetActionText() { return this.ToString(); }

        /// <summary>
        /// Returns a description of the two toggled actions.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            Func<Action, string> actionToStr = (a) => a == null ? "None" : a.ToString();
            return string.Format("Toggle: [{0}]/[{1}]", actionToStr(Action1), actionToStr(Action2));
        }

        /// <summary>
        /// Overridden Equals method for comparison purposes.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var action = obj as ToggleAction;
            if (action == null)
            {
                return false;
            }
            return base.Equals(obj) && Action1 == action.Action1 && Action2 == action.Action2;
        }
    }
}
