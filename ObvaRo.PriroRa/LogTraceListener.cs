/*
 * Sends text written to this writer to the owning form's Log method, so code that expects a
 * TextWriter can feed the form's log.
 */
using System.IO;

namespace ObvaRo.PriroRa {
    public class LogTraceListener : StringWriter {
        protected PriroRaForm parent;

        public LogTraceListener(PriroRaForm initParent) {
            parent = initParent;
        }

        /// <summary>
        /// Skips the base StringWriter buffer and hands the text straight to the form.
        /// </summary>
        public override void WriteLine(string text) {
            parent.Log(text);
        }

        protected void DoWriteLine(string text) {
            parent.Log(text);
        }

        public override void Write(string text) {
            parent.Log(text);
        }

        protected void DoWrite(string text) {
            parent.Log(text);
        }
    }
}
