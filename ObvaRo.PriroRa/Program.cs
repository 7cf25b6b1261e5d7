using System;
using System.Windows.Forms;

namespace ObvaRo.PriroRa {
    public static class Program {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for its dialogs and COM-based controls.
        /// </summary>
        [STAThread]
        public static void Main() {
            Application.EnableVisualStyles();
            Application.Run(new PriroRaForm());
        }
    }
}
