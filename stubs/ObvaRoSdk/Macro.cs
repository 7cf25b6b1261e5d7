// Stand-in for the maker's device SDK: macros, and the simulated output device they send through.
// The output device writes one line per signal output to the file named by OBVARO_OUTPUT, else to
// standard error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObvaRo.IR;

namespace ObvaRo.Macro
{
    public class Macro
    {
        public Macro()
        {
            Signals = new List<IRPacket>();
        }

        public string Name { get; set; }
        public List<IRPacket> Signals { get; set; }

        /// <summary>
        /// Outputs the macro's signals, in order.
        /// </summary>
        public void Execute()
        {
            var file = Environment.GetEnvironmentVariable("OBVARO_OUTPUT");
            lock (typeof(Macro))
            {
                var output = string.IsNullOrEmpty(file) ? Console.Error : File.AppendText(file);
                foreach (var signal in Signals)
                    output.WriteLine("Output signal '{0}': {1}", signal.Name, BitConverter.ToString((signal as ModulatedSignal)?.SigData ?? new byte[0]));
                output.Flush();
                if (output != Console.Error)
                    output.Dispose();
            }
        }
    }

    public class MacroQueue
    {
        public enum MacroOrdering
        {
            ByFrequency,
            Sequential,
            Interleave,
        }
    }
}
