using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using ObvaRo.ObvaRo4;
using ObvaRo.Util;
using ObvaRo.ObvaRoGUI;

namespace ObvaRo.PriroRa.ObvaRo {
    public class ObvaRoManager {
        private ObvaRoSearchDialog searchDlg;
        private readonly PriroRaForm priroRa;
        /// <summary>
        /// Keys are the LocationInfo used by Connect. An entry means Connect has succeeded for that
        /// unit.
        /// </summary>
        private readonly Dictionary<LocationInfo, IObvaRo4> connectedRR4s = new Dictionary<LocationInfo, IObvaRo4>();

        public ObvaRoManager(PriroRaForm priroRa)
        {
            this.priroRa = priroRa;
        }        

        /// <summary>
        /// Gets the available ObvaRo units.
        /// </summary>
        /// <returns>An array containing all the RedRats found.</returns>
        public LocationInfo[] AvailableRedRats()
        {
            // A full search runs only once per manager. Later calls use the cached results.
            if (!this.HaveDoneSearch) {
                FindRedRats();
            }
            return RRUtil.FindRedRatsNoLookup();
        }

        /// <summary>
        /// Gets a ObvaRo by name. If it can't be found, it returns null.
        /// </summary>
        /// <param name="rrName">The name of the ObvaRo to find.</param>
        /// <returns></returns>
        public IObvaRo GetObvaRo(string rrName)
        {            
            var found = this.AvailableRedRats().FirstOrDefault(li => li.Name.Equals(rrName, System.StringComparison.InvariantCultureIgnoreCase));
            return (found != null ? found.GetObvaRo() : null);
        }

        public IObvaRo GetObvaRoNoNewSearch(string rrName)
        {
            var found = RRUtil.FindRedRatsNoLookup().FirstOrDefault(li => li.Name.Equals(rrName, System.StringComparison.InvariantCultureIgnoreCase));
            return (found != null ? found.GetObvaRo() : null);
        }

        public LocationInfo DefaultObvaRo { get; set; }

        
        /// <summary>
        /// Refind all RedRats as specified in the user options.
        /// </summary>
        public void FindRedRats()
        {
            lock (findRRLock) { // allow only one invocation at a time...
                // Existing units are disposed inside the lock, so one caller can't dispose the
                // units that another is still finding.
                RRUtil.DisposeOfAllRedRats();
                DisconnectAll();
                // When network box search is off, a lookup-free search runs synchronously with a
                // fixed type mask.
                if (!this.priroRa.Options.DoIrNetBoxSearch) {
                    RRUtil.FindRedRats(LocationInfo.ObvaRoType.RR3 | LocationInfo.ObvaRoType.XMOS_USB | LocationInfo.ObvaRoType.RRX); // do lookup-free search
                    this.HaveDoneSearch = true;
                } else {
                    // The lookup runs on a background thread while the modal dialog blocks this
                    // thread. The thread starts once the dialog is shown and closes it when it
                    // finishes.
                    this.searchDlg = new ObvaRoSearchDialog {Icon = this.priroRa.Icon};
                    this.searchDlg.Shown += (s, e) => new System.Threading.Thread(DoObvaRoLookup)
                                        {
                                            Name = "ObvaRo Lookup Thread",
                                            IsBackground = true
                                        }.Start();
                    this.searchDlg.ShowDialog();
                }
                // The menu is rebuilt from the results, whichever branch ran.
                this.priroRa.SetupObvaRoMenuItems(RRUtil.FindRedRatsNoLookup().ToList());
            }
        }

        public void Connect(LocationInfo li) {
            // Units already connected are ignored. Units that are not IObvaRo4 are never connected
            // or tracked.
            if (this.connectedRR4s.ContainsKey(li))
                return;
            var rr = li.GetObvaRo() as IObvaRo4;
            if (rr == null)
                return;
            rr.Connect();
            this.connectedRR4s.Add(li, rr);
        }

        public void DisconnectAll() {
            foreach (var rr in this.connectedRR4s.Values)
                rr.Disconnect();
            // The dictionary is cleared so that later Connect calls reconnect instead of being
            // skipped.
            this.connectedRR4s.Clear();
        }

        protected void DoObvaRoLookup() {            
            try {
                RRUtil.FindRedRats();
            } catch (Exception ex) {
                new ExceptionMessageBox(ex) {                                                
                                                Icon = this.priroRa.Icon,
                                                Text = "ObvaRo Control Error"
                                            }.ShowDialog();
            } finally {
                // Runs on the lookup thread, so closing the dialog must be marshalled to its UI
                // thread.
                if (this.searchDlg.InvokeRequired) {
                    this.searchDlg.Invoke(new Action(() => this.searchDlg.Close()));
                } else {                                                                        
                    this.searchDlg.Close();
                }
                // Set even when the lookup failed, so AvailableRedRats does not search again.
                this.HaveDoneSearch = true;
            }
        }

        /// <summary>
        /// Used only to ensure that two threads do not need to invoke FindRedRats() on the same PriroRa simultaneously.
        /// </summary>
        private readonly object findRRLock = new Object();

        private bool HaveDoneSearch { get; set; }
    }
}
