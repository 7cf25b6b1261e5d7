using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObvaRo.TestManager.TMRemoteControlBase;
using ObvaRo.TestManager.TMRemoteControlBase.Forms;
using ObvaRo.TestManager.TMRemoteControlBase.Wpf;
using ObvaRo.TestManager.TMRemoteFoxtel;
using ObvaRo.TestManager.TMRemotes.Sky;

namespace RemoteHost
{
    /// <summary>
    /// The host's part: with no argument, lists the remotes by their [TMRemote] name; given a name
    /// (or a remote's type name), opens that remote and prints each signal it sends.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                foreach (var name in Remotes().Keys)
                    Console.WriteLine(name);
                return 0;
            }
            if (args[0] == "Foxtel" && Type.GetType("Mono.Runtime") == null)
            {
                WpfHost.ShowFoxtel();
                return 0;
            }
            Type type;
            if (!Remotes().TryGetValue(args[0], out type))
                type = typeof(TMSkyRemote).Assembly.GetTypes().FirstOrDefault(t => t.Name == args[0] && typeof(TMFormRemote).IsAssignableFrom(t));
            if (type == null)
            {
                Console.WriteLine("No remote named {0}.", args[0]);
                return 1;
            }
            Application.Run(Open((TMFormRemote)Activator.CreateInstance(type), args[0]));
            return 0;
        }

        /// <summary>
        /// The WinForms remotes by their [TMRemote] name.
        /// </summary>
        public static Dictionary<string, Type> Remotes()
        {
            return typeof(TMSkyRemote).Assembly.GetTypes()
                .Where(t => typeof(TMFormRemote).IsAssignableFrom(t) && t.IsDefined(typeof(TMRemoteAttribute), false))
                .ToDictionary(t => ((TMRemoteAttribute)t.GetCustomAttributes(typeof(TMRemoteAttribute), false)[0]).Name);
        }

        /// <summary>
        /// A window for the remote, with its handlers hooked and its signals printed.
        /// </summary>
        public static Form Open(TMFormRemote remote, string name)
        {
            var form = new Form { Name = name, Text = name };
            remote.Initialize(form);
            // The remotes place their buttons in the pixels of their background image.
            form.AutoScaleMode = AutoScaleMode.None;
            form.Paint += remote.TMremote_Paint;
            form.MouseDown += remote.TMremote_MouseDown;
            form.MouseMove += remote.TMremote_MouseMove;
            remote.SignalOutput += (sender, signal) => Console.WriteLine("{0}: {1}", name, signal);
            return form;
        }
    }

    /// <summary>
    /// The WPF side of the host, apart so that nothing of it loads under Mono.
    /// </summary>
    public static class WpfHost
    {
        /// <summary>
        /// The WPF remote, shown by the WPF side of the host (Windows only).
        /// </summary>
        public static void ShowFoxtel()
        {
            var window = new TMFoxtelRemote().Remote;
            var control = (IWpfRemoteControl)window;
            control.CloseButtonVisible = true;
            control.SignalOutput += (sender, e) => Console.WriteLine("Foxtel: {0}", ((IrOutputRoutedEventArgs)e).SignalName);
            control.OnRightMouseButtonDown += (sender, e) => Console.WriteLine("Foxtel: right button");
            new System.Windows.Application().Run(window);
        }
    }
}
