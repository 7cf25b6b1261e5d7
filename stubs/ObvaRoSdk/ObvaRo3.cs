// Stand-in for the maker's device SDK: a simulated input device. While its detector is enabled it
// raises RCDetectorSignalIn for each line of the file named by its signals option or else by
// OBVARO_SIGNALS, from the start of the file and then for each line appended to it: a signal's data in hex, "xmp1 REG KEY [MODIFIERS]" for
// an XMP-1 key, or "timeout" for an acquisition timeout.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ObvaRo.AVDeviceMngmt.Decode.Decoders.XMP1;
using ObvaRo.IR;
using ObvaRo.ObvaRo4.StreamIO;

namespace ObvaRo.ObvaRo3
{
    public interface IObvaRo3 : IObvaRo
    {
        event EventHandler RCDetectorSignalIn;
        bool RCDetectorEnabled { get; set; }
        double MinPauseSize { get; set; }
        int LengthMeasurementDelta { get; set; }
        int MaxNumLengths { get; set; }
        double LengthToMilliSec(uint length);
    }

    public enum SignalEventAction
    {
        IR_SIGNAL_RECEIVED,
        ACQUISITION_TIMEOUT,
        UEI_SIGNAL_RECEIVED,
        PRONTO_SIGNAL_RECEIVED,
    }

    public class SignalEventArgs : EventArgs
    {
        public SignalEventArgs(SignalEventAction action, ModulatedSignal signal, Exception exception = null)
        {
            Action = action;
            ModulatedSignal = signal;
            Exception = exception;
        }

        public SignalEventAction Action { get; private set; }
        public ModulatedSignal ModulatedSignal { get; private set; }
        public Exception Exception { get; private set; }
    }

    public class ObvaRo3Device : ObvaRo4StreamIO, IObvaRo3
    {
        /// <summary>Lengths are counted in microseconds.</summary>
        private const double MilliSecPerLength = 0.001;
        private Thread feed;
        private long position;
        private volatile bool enabled;

        public ObvaRo3Device(LocationInfo location, SimulatedFlash flash = null) : base(location, flash)
        {
            MinPauseSize = 18.05;
            LengthMeasurementDelta = 56;
            MaxNumLengths = 16;
        }

        public event EventHandler RCDetectorSignalIn;

        public double MinPauseSize { get; set; }
        public int LengthMeasurementDelta { get; set; }
        public int MaxNumLengths { get; set; }

        public double LengthToMilliSec(uint length)
        {
            return length * MilliSecPerLength;
        }

        public bool RCDetectorEnabled
        {
            get { return enabled; }
            set
            {
                if (value && !IsConnected())
                    Connect();
                enabled = value;
                if (value && feed == null)
                {
                    feed = new Thread(Feed) { IsBackground = true, Name = LocationInformation.Name + " input" };
                    feed.Start();
                }
            }
        }

        private void Feed()
        {
            string file;
            if (!LocationInformation.Options.TryGetValue("signals", out file))
                file = Environment.GetEnvironmentVariable("OBVARO_SIGNALS");
            while (true)
            {
                Thread.Sleep(200);
                if (!enabled || !IsConnected() || string.IsNullOrEmpty(file) || !File.Exists(file))
                    continue;
                string line;
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    stream.Position = Math.Min(position, stream.Length);
                    line = ReadLine(stream);
                    if (line == null)
                        continue;
                    position = stream.Position;
                }
                var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                var handler = RCDetectorSignalIn;
                if (handler == null)
                    continue;
                if (words[0] == "timeout")
                    handler(this, new SignalEventArgs(SignalEventAction.ACQUISITION_TIMEOUT, null, new TimeoutException("Signal acquisition timed out.")));
                else if (words[0] == "xmp1")
                    handler(this, new SignalEventArgs(SignalEventAction.IR_SIGNAL_RECEIVED, ModulatedSignal.FromXmp1(int.Parse(words[1]), int.Parse(words[2]),
                        words.Length > 3 ? (XMP1SignalKey.KeyModifier)Enum.Parse(typeof(XMP1SignalKey.KeyModifier), words[3]) : XMP1SignalKey.KeyModifier.NONE)));
                else
                    handler(this, new SignalEventArgs(SignalEventAction.IR_SIGNAL_RECEIVED, new ModulatedSignal { SigData = ModulatedSignal.FromHex(words[0]) }));
            }
        }

        /// <summary>
        /// A whole line from the stream, or null while the next line is not yet complete.
        /// </summary>
        private static string ReadLine(Stream stream)
        {
            var bytes = new System.Collections.Generic.List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\n')
                    return System.Text.Encoding.UTF8.GetString(bytes.ToArray()).Trim();
                bytes.Add((byte)b);
            }
            return null;
        }
    }
}
