using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObvaRo.Config;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRoGUI;
using ObvaRo.SignalDBUtil;
using Xunit;

namespace ObvaRo.Tests
{
    public class SignalDBUtilTests : FormTest
    {
        private static readonly string Database = Path.Combine(Folder, "db.xml");

        static SignalDBUtilTests()
        {
            // SigData is base64, as XmlSerializer writes byte arrays. It must match the bytes fed
            // below for a decode to name TV: Power.
            File.WriteAllText(Database, "<AVDeviceDB xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><AVDevices><AVDevice><Name>TV</Name><Signals>" +
                "<IRPacket xsi:type=\"ModulatedSignal\"><Name>Power</Name><SigData>AQID</SigData></IRPacket></Signals></AVDevice></AVDevices></AVDeviceDB>");
        }

        private static void Set(string name, object value)
        {
            // The value is also passed as the default, then assigned, so both a new key and an
            // existing one end up holding it.
            Configuration.Provider.GetOrCreateValue("SignalDBUtil", name, value).Value = value;
        }

        private static string Output(DecodeForm form)
        {
            return form.Controls.OfType<RichTextBox>().Single().Text;
        }

        /// <summary>
        /// The lines printed, without their time.
        /// </summary>
        private static string[] Lines(DecodeForm form)
        {
            // Each line starts with 11 characters of time. Lines of 11 or fewer, such as the empty
            // one after the last newline, are dropped.
            return Output(form).Split('\n').Where(l => l.Length > 11).Select(l => l.Substring(11)).ToArray();
        }

        private static void Run(Action<DecodeForm> body, params string[] args)
        {
            var form = Program.CreateDecodeForm(args);
            form.Show();
            try
            {
                body(form);
            }
            finally
            {
                form.Close();
            }
        }

        private class Probe : DecodeForm
        {
            /// <summary>
            /// The null arguments are enough here, as the probe only calls TruncateSignalData.
            /// </summary>
            public Probe() : base(null, null)
            {
            }

            public void Truncate(ModulatedSignal signal, int length)
            {
                TruncateSignalData(signal, length);
            }
        }

        [Fact]
        public void StartRemembersTheDatabaseAndLoadsItAgain()
        {
            Set("LogDecoderOutput", false);
            Run(form => Assert.NotNull(form.AVDeviceDB.GetAVDevice("TV")), Database);
            // With no file given, the database of the last run is loaded only while LoadLastFile
            // is on.
            Set("LoadLastFile", true);
            Run(form => Assert.NotNull(form.AVDeviceDB.GetAVDevice("TV")));
            Set("LoadLastFile", false);
            Run(form => Assert.Empty(form.AVDeviceDB.AVDevices));
        }

        [Fact]
        public void EachReceivedSignalIsDecoded()
        {
            Set("LogDecoderOutput", false);
            Run(form =>
            {
                Feed(SignalsFile, "010203");
                Feed(SignalsFile, "0A0B");
                Assert.True(Pump(() => Lines(form).Length == 2));
                var lines = Lines(form);
                Assert.Equal("RRX (x1): Input RC signal: TV: Power (3)", lines[0]);
                // A signal not in the database prints an empty name and its length.
                Assert.Equal("RRX (x1): Input RC signal:  (2)", lines[1]);
            }, Database);
        }

        [Fact]
        public void EveryKindOfEventPrintsWhatItIs()
        {
            Set("LogDecoderOutput", false);
            Run(form =>
            {
                // Plain EventArgs carry no signal event, so the form reports an unknown event
                // type.
                form.RCSignalDataIn(null, EventArgs.Empty);
                form.RCSignalDataIn(null, new SignalEventArgs(SignalEventAction.ACQUISITION_TIMEOUT, null, new TimeoutException("late")));
                form.RCSignalDataIn(null, new SignalEventArgs(SignalEventAction.IR_SIGNAL_RECEIVED, new ModulatedSignal { SigData = new byte[0] }));
                form.RCSignalDataIn(null, new SignalEventArgs(SignalEventAction.UEI_SIGNAL_RECEIVED, null));
                form.RCSignalDataIn(null, new SignalEventArgs((SignalEventAction)99, null));
                var lines = Lines(form);
                Assert.Equal("RRX (x1): Unknown event type.", lines[0]);
                Assert.Equal("RRX (x1): Error during RC detector input: late", lines[1]);
                Assert.StartsWith("RRX (x1): Error during signal decoding: The signal holds no data.", lines[2]);
                // Only the first lines and the last are pinned; the exception line is matched by
                // its start.
                Assert.Equal("RRX (x1): Unknown return", lines.Last());
            }, Database);
        }

        [Fact]
        public void DecoderLogHoldsTheDecodes()
        {
            var log = Path.Combine(Folder, "decoder.log");
            Set("LogDecoderOutput", true);
            Set("DecoderOutputLogFile", log);
            Run(form =>
            {
                form.RCSignalDataIn(null, new SignalEventArgs(SignalEventAction.IR_SIGNAL_RECEIVED, new ModulatedSignal { SigData = new byte[] { 1, 2, 3 } }));
                Assert.Equal("01-02-03 (3 bytes): TV: Power", File.ReadAllLines(log).Single());
            }, Database);
            // Closing the window lets the log go.
            using (new FileStream(log, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
            // Logging is switched off again so that later tests do not write the log.
            Set("LogDecoderOutput", false);
        }

        [Fact]
        public void ALogFileThatCannotBeCreatedIsShownAndTheFormGoesOn()
        {
            Set("LogDecoderOutput", true);
            // The folder "missing" is not created, so the log file cannot be opened.
            Set("DecoderOutputLogFile", Path.Combine(Folder, "missing", "decoder.log"));
            bool shown = false;
            // The box appears while the form is being created, so the handler is registered before
            // Run.
            WhenShown<ExceptionMessageBox>(box => { shown = true; box.Close(); });
            Run(form =>
            {
                Assert.True(shown);
                Feed(SignalsFile, "010203");
                Assert.True(Pump(() => Output(form).Contains("TV: Power")));
            }, Database);
            Set("LogDecoderOutput", false);
        }

        [Fact]
        public void SwitchingAndClosingStopTheDeviceInput()
        {
            var input = (IObvaRo3)Util.RRUtil.FindRedRats().First(li => li.Name == "input1").GetObvaRo();
            var form = Program.CreateDecodeForm(new[] { Database });
            form.Show();
            var first = form.ObvaRo3;
            // The form starts with the first unit found and its detector on. Switching units turns
            // the old detector off.
            Assert.True(first.RCDetectorEnabled);
            form.ObvaRo3 = input;
            Assert.False(first.RCDetectorEnabled);
            Assert.True(input.RCDetectorEnabled);
            form.Close();
            // Closing turns the detector off and disconnects the unit.
            Assert.False(input.RCDetectorEnabled);
            Assert.False(input.IsConnected());
        }

        [Fact]
        public void TruncatedSignalDataEndsWithAMarker()
        {
            var signal = new ModulatedSignal { SigData = new byte[] { 1, 2, 3, 4 } };
            using (var probe = new Probe())
            {
                // Truncating to the current length leaves the data as it is. Truncating to 2 keeps
                // two bytes and appends 127: {1,2,3,4} becomes {1,2,127}.
                probe.Truncate(signal, 4);
                Assert.Equal(4, signal.SigData.Length);
                probe.Truncate(signal, 2);
            }
            // The signal is changed in place, so it still holds the result after the probe is
            // disposed.
            Assert.Equal(new byte[] { 1, 2, 127 }, signal.SigData);
        }
    }
}
