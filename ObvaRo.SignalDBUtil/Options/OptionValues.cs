/*
 * Exposes a few application settings as typed static properties, each backed by a ConfigValue that
 * the static constructor gets from Configuration.Provider under one shared key, with a default.
 * Getters read BooleanValue or StringValue and setters assign Value, so each get and set goes
 * straight to the provider's object.
 */
using System.Windows.Forms;
using ObvaRo.Config;

namespace ObvaRo.SignalDBUtil.Options
{
    static class OptionValues
    {
        private static readonly ConfigValue loadLastFile;
        private static readonly ConfigValue lastFile;
        private static readonly ConfigValue logDecoderOutput;
        private static readonly ConfigValue decoderOutputLogFile;
        private static readonly ConfigValue includeIrNetBoxInSearch;

        private const string regKeyName = "SignalDBUtil";

        /// <summary>
        /// Runs once before any property is first used, so every field is set before a getter reads
        /// it. The third argument is the default: false, an empty string or true.
        /// </summary>
        static OptionValues()
        {
            loadLastFile = Configuration.Provider.GetOrCreateValue(regKeyName, "LoadLastFile", false);
            lastFile = Configuration.Provider.GetOrCreateValue(regKeyName, "LastFile", "");
            logDecoderOutput = Configuration.Provider.GetOrCreateValue(regKeyName, "LogDecoderOutput", false);
            decoderOutputLogFile = Configuration.Provider.GetOrCreateValue(regKeyName, "DecoderOutputLogFile", "");
            // The stored name differs from the property name. If the property is renamed, this
            // string must stay the same to reach the same setting.
            includeIrNetBoxInSearch = Configuration.Provider.GetOrCreateValue(regKeyName, "IncludeIrNbInSearch", true);
        }

        public static bool LoadLastFile
        {
            get { return loadLastFile.BooleanValue; }
            set { loadLastFile.Value = value; }
        }

        public static string LastFile
        {
            get { return lastFile.StringValue; }
            set { lastFile.Value = value; }
        }

        public static bool LogDecoderOutput
        {
            get { return logDecoderOutput.BooleanValue; }
            set { logDecoderOutput.Value = value; }
        }

        public static string DecoderOutputLogFile
        {
            get { return decoderOutputLogFile.StringValue; }
            set { decoderOutputLogFile.Value = value; }
        }

        public static bool IncludeIrNetBoxInSearch
        {
            get { return includeIrNetBoxInSearch.BooleanValue; }
            set { includeIrNetBoxInSearch.Value = value; }
        }
    }
}
