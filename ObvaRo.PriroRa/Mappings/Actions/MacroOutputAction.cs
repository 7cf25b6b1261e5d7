/*
 * Runs a named macro as an action. The name is stored as plain text and resolved against the
 * application's mapping sets each time DoAction runs, so the action follows later edits to the
 * macros as long as the name still matches. The nested converter feeds the property grid a
 * drop-down of the current macro names.
 */
using System;
using ObvaRo.Macro;
using System.ComponentModel;
using System.Diagnostics;

namespace ObvaRo.PriroRa.Mappings.Actions {
    [DisplayName("Macro Output")]
    public class MacroOutputAction : Action {

        [DisplayName("Macro Name")]
        [Description("The macro to be executed.")]
        [Category("Macro Output")]
        [TypeConverter(typeof(MacroOutputActionConverter))]
        public string MacroName { get; set; }

        public override void DoAction()
        {
            global::ObvaRo.Macro.Macro macro = PriroRaForm.Instance.AllMappingSets.GetMacro(MacroName);
            // When the lookup returns null, only an error trace is written and nothing is thrown.
            if (macro != null) {
                macro.Execute();
                Trace.WriteLineIf(actionTraceSwitch.TraceInfo, "Executed macro: " + macro.Name, actionTraceCategory);
            } else {
                Trace.WriteLineIf(actionTraceSwitch.TraceError, "Macro is null." + MacroName, actionTraceCategory);
            }
        }

        public override string GetActionText() {
            return MacroName; 
        }

        public override string ToString() {
            return string.Format("Macro: {0}", MacroName);
        }

        public override bool Equals(object obj) {
            MacroOutputAction m = obj as MacroOutputAction;
            if (m == null) return false;
            return base.Equals(obj) && this.MacroName == m.MacroName;
        }

        /// <summary>
        /// Equal names give equal hashes; with no name set it falls back to base.GetHashCode.
        /// </summary>
        public override int GetHashCode() {
            if (MacroName == null) return base.GetHashCode();
            return this.MacroName.GetHashCode();
        }

        /// <summary>
        /// Supported and Exclusive both return true, so the grid offers a drop-down and accepts
        /// only names taken from it.
        /// </summary>
        internal class MacroOutputActionConverter : StringConverter {

            public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
                return true;
            }
         
            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
                return true; 
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
                if (context.Instance is MacroOutputAction) {
                    // Read fresh on each call, so the list matches the macros present when the
                    // drop-down opens.
                    global::ObvaRo.Macro.Macro[] macros = PriroRaForm.Instance.AllMappingSets.Macros;
                    string[] macroNames = new string[macros.Length];
                    for (int i = 0; i < macros.Length; i++) {
                        macroNames[i] = macros[i].Name;
                    }
                    return new StandardValuesCollection(macroNames);
                } else {
                    // Any other owning object gets a single empty entry.
                    return new StandardValuesCollection(new string[] {""});
                }
            }
        }
    }
}
