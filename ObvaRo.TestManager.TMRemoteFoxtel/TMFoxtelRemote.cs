/*
 * Registers the Foxtel remote under the "Foxtel" attribute name; every read of Remote builds a new
 * window.
 */
using System.Windows;
using ObvaRo.TestManager.TMRemoteControlBase;
using ObvaRo.TestManager.TMRemoteControlBase.Wpf;

namespace ObvaRo.TestManager.TMRemoteFoxtel {
    [TMRemote("Foxtel")]
    public class TMFoxtelRemote : TMWpfRemote {
        public override Window Remote {
            get { return new FoxtelRemoteControl(); }
        }
    }
}
