using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObvaRo.Tests
{
    /// <summary>
    /// Points the settings of the simulated devices, the settings store and the stand-ins' output
    /// at files of this test run.
    /// </summary>
    public abstract class SimulatedDevicesTest
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "obvaro-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string SignalsFile = Path.Combine(Folder, "signals.txt");
        public static readonly string InputSignals = Path.Combine(Folder, "input1.txt");
        public static readonly string User32Log = Path.Combine(Folder, "user32.log");
        public static readonly string OutputLog = Path.Combine(Folder, "output.log");

        static SimulatedDevicesTest()
        {
            Directory.CreateDirectory(Folder);
            var devices = Path.Combine(Folder, "devices.txt");
            File.WriteAllLines(devices, new[]
            {
                "irnetbox box3 ip=127.0.0.1 mk=3 modules=2 ti=6D02 version=4.1.0",
                "irnetbox box4 ip=127.0.0.2 mk=4 flashid=999",
                "xmos adaptor1 device=XMOS-1 modules=1 summary=old",
                "rrx x1 version=1.2.0 summary=binary",
                "rr3 input1 signals=" + InputSignals,
            });
            File.WriteAllText(SignalsFile, "");
            File.WriteAllText(InputSignals, "");
            Environment.SetEnvironmentVariable("OBVARO_DEVICES", devices);
            Environment.SetEnvironmentVariable("OBVARO_SIGNALS", SignalsFile);
            Environment.SetEnvironmentVariable("OBVARO_SETTINGS", Path.Combine(Folder, "settings"));
            Environment.SetEnvironmentVariable("OBVARO_USER32_LOG", User32Log);
            Environment.SetEnvironmentVariable("OBVARO_OUTPUT", OutputLog);
            // PriroRa lists the action kinds of every assembly loaded at its first call. Here the
            // remotes' plug-in API shares the process and its WPF types can't load under Mono, so
            // the list is made before any test loads it (RemoteWindow keeps it out of discovery).
            ObvaRo.PriroRa.Mappings.Actions.Action.GetActionTypes();
        }

        /// <summary>
        /// The lines written to a log since the call before, waiting up to a second for them.
        /// </summary>
        public static string[] ReadNew(string log, int expected = 1)
        {
            for (int i = 0; i < 50 && (!File.Exists(log) || File.ReadAllLines(log).Length < expected); i++)
                System.Threading.Thread.Sleep(20);
            if (!File.Exists(log))
                return new string[0];
            var lines = File.ReadAllLines(log);
            File.Delete(log);
            return lines;
        }
    }
}
