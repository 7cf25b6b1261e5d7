/*
 * Launches an external program with optional arguments when the action runs, and the file name is
 * picked through the grid's file-name editor. Failures inside Process.Start are caught and traced,
 * not rethrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace ObvaRo.PriroRa.Mappings.Actions {

    [DisplayName("Start Exe")]
    public class StartExeAction : Action {

        public StartExeAction() {
        }

        public StartExeAction(String exeFileName, String exeArgs) {
            this.ExeFileName = exeFileName;
            this.ExeArgs = exeArgs;
        }

        [DisplayName("Exe File Name")]
        [Description("The filename (maybe needing the full path) of the application to be started.")]
        [Category("Exe Action")]
        [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public String ExeFileName { get; set; }

        [DisplayName("Required Arguments")]
        [Description("Any arguments to be provided to the executable when it starts.")]
        [Category("Exe Action")]
        public String ExeArgs { get; set; }

        public override void DoAction()
        {
            ProcessStartInfo pStart = new ProcessStartInfo
            {
                FileName = this.ExeFileName, 
                Arguments = this.ExeArgs
            };
            try {
                // Process.Start can return null when it starts no new process, hence the null
                // check. Disposing frees only the Process object; the launched program keeps
                // running.
                Process.Start(pStart)?.Dispose();
                // Written only after Start returns without an exception.
                string startMsg = "Starting process '" + ExeFileName + " " + ExeArgs + "'.";
                Trace.WriteLineIf(actionTraceSwitch.TraceInfo, startMsg, actionTraceCategory);
            } catch (Exception ex) {
                string errorMsg = "Error starting process: " + ex.Message + ". [" + ExeFileName + "].";
                Trace.WriteLineIf(actionTraceSwitch.TraceError, errorMsg, actionTraceCategory);
            }
        }

        public override string GetActionText() {
            return this.ExeFileName;
        }

        public override string GetModifierText() {
            return this.ExeArgs;
        }

        public override string ToString() {
            return string.Format("Exec: '{0} {1}'", ExeFileName, ExeArgs);
        }

        public override bool Equals(object obj) {
            StartExeAction s = obj as StartExeAction;
            if (s == null) return false;
            return base.Equals(obj) && 
                this.ExeFileName == s.ExeFileName &&
                this.ExeArgs == s.ExeArgs;
        }

        /// <summary>
        /// Hashes the ToString text, which contains both fields, so actions that are equal by name
        /// and arguments hash alike. With both fields null it falls back to base.GetHashCode.
        /// </summary>
        public override int GetHashCode() {
            if (ExeFileName == null && ExeArgs == null) return base.GetHashCode();
            return this.ToString().GetHashCode();
        }
    }
}
