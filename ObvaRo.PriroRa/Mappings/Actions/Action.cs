/*
 * Defines the abstract base for mapped actions, holding the settings every action shares: the
 * post-action delay, the auto-repeat flag and the editor-only auto-update flag. Subclasses supply
 * DoAction and GetActionText. The XmlInclude list tells XmlSerializer which concrete subclasses
 * may appear wherever an Action is stored. GetActionTypes scans the loaded assemblies once by
 * reflection and caches the result. Clone relies on that cache to decide which properties hold
 * nested actions and must be cloned instead of copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using ObvaRo.PriroRa.Mappings.Actions.VariableTime;

namespace ObvaRo.PriroRa.Mappings.Actions {
    /// <summary>
    /// XmlSerializer can only write or read a field typed as Action if the runtime subclass is
    /// named here or is otherwise known to the serializer.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(KeyAction))]
    [XmlInclude(typeof(MouseAction))]
    [XmlInclude(typeof(AudioAction))]
    [XmlInclude(typeof(MacroOutputAction))]
    [XmlInclude(typeof(StartExeAction))]
    [XmlInclude(typeof(ToggleAction))]
    [XmlInclude(typeof(VariableTimeAction))]
    [XmlInclude(typeof(AcceleratingAction))]
    [XmlInclude(typeof(KeyPressReleaseAction))]
    [XmlInclude(typeof(ShowShifterAction))]
    public abstract class Action {
        /// <summary>
        /// The level is passed as the string form of Off, so tracing stays silent unless
        /// configuration raises it.
        /// </summary>
        public static System.Diagnostics.TraceSwitch actionTraceSwitch = new System.Diagnostics.TraceSwitch("Mapping Actions", "Traces mapping actions", System.Diagnostics.TraceLevel.Off.ToString());
        private static IList<Type> actionTypes;

        public const int DEFAULT_POST_ACTION_DELAY = 50;
        /// <summary>
        /// Starts at 50 ms, so the same delay is written out for any action whose delay was never
        /// changed.
        /// </summary>
        protected int postActionDelay = DEFAULT_POST_ACTION_DELAY;
        protected bool autoUpdateDelay = false;
        public event EventHandler RefreshPropertyGrid;

        public const string actionTraceCategory = "ACTIONS";

        /// <summary>
        /// Forwards the caller's sender and arguments unchanged; with no subscribers it does
        /// nothing.
        /// </summary>
        protected void HandleRefreshPropertyGrid(object sender, EventArgs eventArgs) {
            if (RefreshPropertyGrid != null) {
                RefreshPropertyGrid(sender, eventArgs);
            }
        }

        [System.ComponentModel.DisplayName("Post Action Delay")]
        [System.ComponentModel.Category("Behaviour")]
        [System.ComponentModel.Description("The delay following the execution of the action (ms). This is needed to prevent the action being repeated too quickly " +
            "if the remote control button is held down.")]
        public int PostActionDelay {
            get {
                return postActionDelay;
            }
            set {
                postActionDelay = value;
            }
        }

        [System.ComponentModel.DisplayName("Auto Repeat")]
        [System.ComponentModel.Category("Behaviour")]
        [System.ComponentModel.Description("With a long button press on some remotes, the repeating signal is different to the initial (main) signal. In this case, " +
            "the repeat isn't always recognized, but setting this option to true will cause this action to be repeated. Ensure that the PostActionDelay value is short enough.")]
        public bool AutoRepeatAction { get; set; }

        /// <summary>
        /// Set by the action editor. Not saved: a load sets the delay first, and the switch would replace it.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [XmlIgnore]
        public bool AutoUpdateDelay {
            get {
                return autoUpdateDelay;
            }
            set {
                autoUpdateDelay = value;
            }
        }

        public abstract void DoAction();

        public abstract string GetActionText();

        public virtual string GetModifierText() {
            return "";
        }

        /// <summary>
        /// The first call fills the cache, and every later call returns that list, so assemblies
        /// loaded afterwards are never seen.
        /// </summary>
        public static IList<Type> GetActionTypes() {
            if (actionTypes == null) {
                // IsSubclassOf matches subclasses at any depth, abstract ones included, but never
                // Action itself.
                actionTypes = AppDomain.CurrentDomain.GetAssemblies()
                                     .SelectMany(assembly => assembly.GetTypes(), (assembly, type) => new { assembly, type })
                                     .Where(a => a.type.IsSubclassOf(typeof(Action)))
                                     .Select(a => a.type).ToList();
            }
            return actionTypes;
        }

        /// <summary>
        /// Builds the copy with the parameterless constructor, then copies each public or
        /// non-public instance property. Properties holding an action get their own clone; every
        /// other value is copied as the getter returns it.
        /// </summary>
        public virtual Action Clone() {
            Action newAction = Activator.CreateInstance(GetType()) as Action;
            PropertyInfo[] props = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (PropertyInfo prop in props) {
                // A property declared as Action is not in the scanned list, because Action is not
                // its own subclass, so it needs this separate check.
                if (GetActionTypes().Contains(prop.PropertyType) || prop.PropertyType == typeof(Action)) {
                    Action action = (Action) prop.GetValue(this, null);
                    // A null nested action is skipped, which leaves whatever the new instance's
                    // constructor set.
                    if (action != null) {
                        prop.SetValue(newAction, action.Clone(), null);
                    }
                } else {
                    prop.SetValue(newAction, prop.GetValue(this, null), null);
                }
            }

            return newAction;
		}

        /// <summary>
        /// Only the three base settings are compared, so two different subclasses with equal
        /// settings are reported equal.
        /// </summary>
        public override bool Equals(object obj) {
            Action action = obj as Action;
            if (action == null) return false;
            return PostActionDelay == action.PostActionDelay && AutoRepeatAction == action.AutoRepeatAction && AutoUpdateDelay == action.AutoUpdateDelay;
        }

        public static bool operator ==(Action a, Action b) {
            // Also returns true when both sides are null.
            if (Object.ReferenceEquals(a, b)) return true;
            // The casts to object prevent this check from calling the operator again and
            // recursing.
            if (((object)a == null) || ((object)b == null)) return false;
            return a.Equals(b);
        }

        public static bool operator !=(Action a, Action b) {
            return !(a == b);
        }

        /// <summary>
        /// Returns the display name for the specified action taken from the DisplayNameAttribute.
        /// </summary>
        /// <param name="action">The action for which the display name is required.</param>
        /// <returns>The display name for the action.</returns>
        public static string DisplayName(Action action) {
            if (action == null) return null;
            return DisplayName(action.GetType());
        }

        /// <summary>
        /// Returns the display name for the specified action taken from the DisplayNameAttribute.
        /// </summary>
        /// <param name="type">The type of the action for which the display name is required.</param>
        /// <returns>The display name for the action.</returns>
        public static string DisplayName(Type type) {
            if (type == null) return null;
            // Passing true lets a subclass without its own DisplayName attribute use one declared
            // on an ancestor; with no attribute anywhere, the method returns null.
            var actionAttribute = type.GetCustomAttributes(typeof(System.ComponentModel.DisplayNameAttribute), true).FirstOrDefault() as System.ComponentModel.DisplayNameAttribute;
            if (actionAttribute == null) return null;
            return actionAttribute.DisplayName;
        }
    }
}
