// Stand-in for the TestManager host's plug-in API: the WPF side (remote window, its button and the
// routed event that carries a signal name) and the host's log writer type.
using System.Windows;
using System.Windows.Controls;

namespace ObvaRo.TestManager.TMRemoteControlBase.Wpf
{
    public abstract class TMWpfRemote
    {
        public abstract Window Remote { get; }
    }

    public interface IWpfRemoteControl
    {
        event RoutedEventHandler SignalOutput;
        event RoutedEventHandler OnRightMouseButtonDown;
        bool CloseButtonVisible { get; set; }
    }

    public class IrOutputRoutedEventArgs : RoutedEventArgs
    {
        public IrOutputRoutedEventArgs(RoutedEvent routedEvent, string signalName) : base(routedEvent)
        {
            SignalName = signalName;
        }

        public string SignalName { get; private set; }
    }

    /// <summary>
    /// A remote's button: a click raises SignalOutput, which bubbles up to the remote window.
    /// </summary>
    public class WpfRcButton : Button
    {
        public static readonly RoutedEvent SignalOutputEvent =
            EventManager.RegisterRoutedEvent("SignalOutput", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WpfRcButton));

        public static void AddSignalOutputHandler(DependencyObject element, RoutedEventHandler handler)
        {
            ((UIElement)element).AddHandler(SignalOutputEvent, handler);
        }

        public string SignalName { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new IrOutputRoutedEventArgs(SignalOutputEvent, SignalName));
        }
    }
}

namespace ObvaRo.TestManager.Core.Logging
{
    public class PassThruLogWriter
    {
    }
}
