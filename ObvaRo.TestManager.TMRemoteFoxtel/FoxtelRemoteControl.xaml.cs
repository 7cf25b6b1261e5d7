/*
 * Draggable WPF window for a Foxtel remote that implements IWpfRemoteControl. It relays routed
 * events from its controls to subscribers of SignalOutput and OnRightMouseButtonDown. IrFlashOn
 * and IrFlashOff show or hide the irFlash element. The optional close button closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObvaRo.TestManager.Core.Logging;
using ObvaRo.TestManager.TMRemoteControlBase;
using ObvaRo.TestManager.TMRemoteControlBase.Wpf;

namespace ObvaRo.TestManager.TMRemoteFoxtel {
    public partial class FoxtelRemoteControl : Window, IWpfRemoteControl {
        protected TMWpfRemote remote;
        protected bool isLoaded;
        protected PassThruLogWriter errLog;

        public FoxtelRemoteControl() {
            InitializeComponent();
        }

        public event RoutedEventHandler SignalOutput;


        #region DockIrFlash
        public void IrFlashOn() {
            this.irFlash.Visibility = Visibility.Visible;
        }

        public void IrFlashOff() {
            this.irFlash.Visibility = Visibility.Hidden;
        }
        #endregion

        #region IWpfRemoteControl Members

        public event RoutedEventHandler OnRightMouseButtonDown;

        public bool CloseButtonVisible {
            get { return closeButton.Visibility == Visibility.Visible; }
            // Hidden rather than Collapsed, so the button keeps its layout space when not shown.
            set { this.closeButton.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        public void SignalOutputHandler(object sender, RoutedEventArgs e) {
            IrOutputRoutedEventArgs args = e as IrOutputRoutedEventArgs;
            // Events whose arguments are not IrOutputRoutedEventArgs are dropped silently; only IR
            // output is relayed.
            if (args == null) return;
            // The window becomes the sender, so subscribers see the remote rather than the inner
            // control.
            if (SignalOutput != null) SignalOutput(this, args);
        }

        public void RightMouseButtonDown(object sender, RoutedEventArgs e) {
            // Unlike SignalOutput, this passes the original sender through unchanged.
            if (OnRightMouseButtonDown != null) OnRightMouseButtonDown(sender, e);
        }

        #endregion

        private void CloseButtonOnClick(object sender, RoutedEventArgs routedEventArgs) {
            Close();
        }
    }
}
