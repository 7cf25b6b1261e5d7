/*
 * Keeps application options in fields backed by ConfigValue entries obtained from
 * Configuration.Provider. Load must run before the matching setters, and LoadRRParams before the
 * three RR setters, because each setter updates its field and then writes to its ConfigValue. A
 * stored value that cannot be converted is replaced by the default, which is also written back.
 * LoadRRParams may connect to the device for a moment so that its reported values serve as
 * defaults. RemoteServer, RemotePort, LocalPort, DoListen and DoConnect read and write their
 * ConfigValue directly, with no field of their own.
 */
using System;
using ObvaRo.Config;
using static ObvaRo.Macro.MacroQueue;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4;

namespace ObvaRo.PriroRa.Options
{
    public class OptionValues
    {
        public const int DEFAULT_PORT_NO = 8000;
        
        /// <summary>
        /// Each setting pairs a constant entry name, the ConfigValue found under that name, and a
        /// field holding the value that was read.
        /// </summary>
        protected const string postActionDelayName = "PostActionDelay";
        protected ConfigValue postActionDelayRK;
        /// <summary>
        /// Passed as the default to GetOrCreateValue, so it depends on the constant in Action.
        /// </summary>
        protected int postActionDelayDefaultValue = Mappings.Actions.Action.DEFAULT_POST_ACTION_DELAY;
        protected int postActionDelay;

        protected const string startupEnableName = "StartEnabled";
        protected ConfigValue startupEnableRK;
        protected bool enableIROnStartup;

        //default false
        protected const string hideOnMinimizeName = "HideOnMinimize";
        protected ConfigValue hideOnMinimizeRK;
        protected bool hideOnMinimize;

        //default is 50
        protected const string mouseAcclerationName = "MouseAcceleration";
        protected ConfigValue mouseAccelRK;
        protected int mouseAccelDefaultValue = 50;
        protected int mouseAcceleration;

        //default is 30
        protected const string mouseMaxSpeedName = "MouseMaxSpeed";
        protected ConfigValue mouseMaxSpeedRK;
        protected int mouseMaxSpeedDefaultValue = Mappings.Actions.MouseAction.DEFAULT_MOUSE_MAX_SPEED;
        protected int mouseMaxSpeed;

        //if true, set RR params
        protected const string setRRConfigName = "SetRRConfig";
        protected ConfigValue setRRConfigRK;
        protected bool setRRConfigParams;

        //default is RR3.MinPauseSize
        protected const string rrMinPauseName = "MinPauseValue";
        protected ConfigValue rrMinPauseRK;
        protected double minPauseValue;

        //default is RR3.LengthToMilliSec(RR3.LengthMeasurementDelta)
        protected const string rrLengthDeltaName = "LengthDeltaValue";
        protected ConfigValue rrLengthDeltaRK;
        protected double lengthDeltaValue;

        //default is come from RR3.MaxNumLengths
        protected const string rrMaxLengthsName = "MaxLengthsValue";
        protected ConfigValue rrMaxLengthsRK;
        protected int maxLengthsValue;

        //Macro output ordering
        protected const string macroOutputName = "MacroOutput";
        protected ConfigValue macroOutputRK;
        protected MacroOrdering macroOrdering;

        //For remote conenction
        protected const string remoteServerName = "RemoteServer";
        protected ConfigValue remoteServerRK;

        protected const string remotePortName = "RemotePort";
        protected ConfigValue remotePortRK;

        protected const string localPortName = "LocalPort";
        protected ConfigValue localPortRK;

        protected const string doListenName = "Listen";
        protected ConfigValue doListenRK;

        protected const string doConnectName = "Connect";
        protected ConfigValue doConnectRK;

        //IrNetBox search
        protected const string doIrNetBoxSearchName = "IrNetBoxSearch";
        protected ConfigValue doIrNetBoxSearchRK;
        protected bool doIrNetBoxSearch;

        public OptionValues()
        {
        }

        /// <summary>
        /// Reads each setting under key and passes GetOrCreateValue a default. Booleans are given
        /// as the strings "True" or "False" and are read back through BooleanValue.
        /// </summary>
        public void Load(string key)
        {
            postActionDelayRK = Configuration.Provider.GetOrCreateValue(key, postActionDelayName, postActionDelayDefaultValue, false);
            // The (int) cast unboxes, so the stored value must come back as a boxed int or the
            // cast throws.
            postActionDelay = (int)postActionDelayRK.Value;

            startupEnableRK = Configuration.Provider.GetOrCreateValue(key, startupEnableName, "False", false);
            enableIROnStartup = startupEnableRK.BooleanValue;

            hideOnMinimizeRK = Configuration.Provider.GetOrCreateValue(key, hideOnMinimizeName, "False", false);
            hideOnMinimize = hideOnMinimizeRK.BooleanValue;

            mouseAccelRK = Configuration.Provider.GetOrCreateValue(key, mouseAcclerationName, mouseAccelDefaultValue, false);
            mouseAcceleration = (int)mouseAccelRK.Value;

            mouseMaxSpeedRK = Configuration.Provider.GetOrCreateValue(key, mouseMaxSpeedName, mouseMaxSpeedDefaultValue, false);
            mouseMaxSpeed = (int)mouseMaxSpeedRK.Value;

            setRRConfigRK = Configuration.Provider.GetOrCreateValue(key, setRRConfigName, "False", false);
            setRRConfigParams = setRRConfigRK.BooleanValue;

            // The ordering is stored as the enum member's name. A name that Enum.Parse does not
            // recognise throws ArgumentException and is handled by the catch below.
            try
            {
                macroOutputRK = Configuration.Provider.GetOrCreateValue(key, macroOutputName, MacroOrdering.ByFrequency.ToString(), false);
                macroOrdering = (MacroOrdering)Enum.Parse(typeof(MacroOrdering), macroOutputRK.Value.ToString());
            }
            catch (Exception)
            {
                // Falls back to ByFrequency and overwrites the stored value, so the next Load
                // parses it without error.
                macroOrdering = MacroOrdering.ByFrequency;
                macroOutputRK.Value = macroOrdering.ToString();
            }

            // Unlike the other flags, this one defaults to true.
            doIrNetBoxSearchRK = Configuration.Provider.GetOrCreateValue(key, doIrNetBoxSearchName, "True", false);
            doIrNetBoxSearch = doIrNetBoxSearchRK.BooleanValue;
        }

        /// <summary>
        /// Sets the minimum pause, length delta and maximum lengths values. A value already stored
        /// is read as it is. A missing one is created with a default, which is the device's own
        /// value when rr3 is connected and otherwise the constant below.
        /// </summary>
        public void LoadRRParams(string key, IObvaRo3 rr3)
        {
            // Example: with no stored MinPauseValue and rr3 null or not connected, 18.05 is
            // written and used.
            double defaultMinPause = 18.05;
            int defaultMaxLengths = 16;
            double defaultLengthDelta = 0.056;
            IObvaRo4 rr4 = null;

            bool minPauseExists = Configuration.Provider.RegistryValueExists(key, rrMinPauseName);
            bool lengthDeltaExists = Configuration.Provider.RegistryValueExists(key, rrLengthDeltaName);
            bool maxLengthsExists = Configuration.Provider.RegistryValueExists(key, rrMaxLengthsName);
            // The device is contacted only when at least one value is missing and rr3 also
            // implements IObvaRo4. If Connect fails, the error is swallowed and the constants are
            // used.
            if (!minPauseExists||!lengthDeltaExists||!maxLengthsExists)
            {
                rr4 = rr3 as IObvaRo4;
                if (rr4 != null)
                {
                    try
                    {
                        rr4.Connect();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (!minPauseExists)
            {
                // rr3 may be null, in which case the constant default stays.
                if (rr3 != null)
                {
                    if (rr3.IsConnected())
                        defaultMinPause = rr3.MinPauseSize;
                }
                rrMinPauseRK = Configuration.Provider.GetOrCreateValue(key, rrMinPauseName, defaultMinPause, false);
            }
            else
                rrMinPauseRK = Configuration.Provider.GetOrCreateValue(key, rrMinPauseName, null, false);
            try
            {
                minPauseValue = Convert.ToDouble(rrMinPauseRK.Value);
            }
            catch (Exception)
            {
                rrMinPauseRK.Value = defaultMinPause;
                minPauseValue = defaultMinPause;
            }

            if (!lengthDeltaExists)
            {
                if (rr3 != null)
                {
                    if (rr3.IsConnected())
                        defaultLengthDelta = rr3.LengthToMilliSec((uint)rr3.LengthMeasurementDelta);
                }
                rrLengthDeltaRK = Configuration.Provider.GetOrCreateValue(key, rrLengthDeltaName, defaultLengthDelta, false);
            }
            else
                rrLengthDeltaRK = Configuration.Provider.GetOrCreateValue(key, rrLengthDeltaName, null, false);
            try
            {
                lengthDeltaValue = Convert.ToDouble(rrLengthDeltaRK.Value);
            }
            catch (Exception)
            {
                rrLengthDeltaRK.Value = defaultLengthDelta;
                lengthDeltaValue = defaultLengthDelta;
            }

            if (!maxLengthsExists)
            {
                if (rr3 != null)
                {
                    if (rr3.IsConnected())
                        defaultMaxLengths = rr3.MaxNumLengths;
                }
                rrMaxLengthsRK = Configuration.Provider.GetOrCreateValue(key, rrMaxLengthsName, defaultMaxLengths, false);
            }
            else
                rrMaxLengthsRK = Configuration.Provider.GetOrCreateValue(key, rrMaxLengthsName, null, false);
            try
            {
                // If the stored value is a double, Convert.ToInt32 rounds halves to even, so 16.5
                // becomes 16; a string that is not an integer throws FormatException and reaches
                // the catch.
                maxLengthsValue = Convert.ToInt32(rrMaxLengthsRK.Value);
            }
            catch (Exception)
            {
                rrMaxLengthsRK.Value = defaultMaxLengths;
                maxLengthsValue = defaultMaxLengths;
            }

            // With all three values present, rr4 stays null and no connection is opened or closed
            // here.
            if (rr4 != null)
            {
                if (rr4.IsConnected())
                    rr4.Disconnect();
            }
        }

        /// <summary>
        /// Each setter updates the field and then writes to its ConfigValue, so it throws
        /// NullReferenceException if Load has not run.
        /// </summary>
        public int PostActionDelay
        {
            get { return postActionDelay; }
            set { postActionDelay = value; postActionDelayRK.Value = value; }
        }

        public bool DoIrNetBoxSearch
        {
            get { return doIrNetBoxSearch; }
            set { doIrNetBoxSearch = value; doIrNetBoxSearchRK.Value = value; }
        }

        public bool EnableIROnStartup
        {
            get
            {
                return enableIROnStartup;
            }
            set
            {
                enableIROnStartup = value;
                startupEnableRK.Value = value;
            }
        }

        public bool HideOnMinimize
        {
            get
            {
                return hideOnMinimize;
            }
            set
            {
                hideOnMinimize = value;
                hideOnMinimizeRK.Value = value;
            }
        }

        public int MouseAccelerationFactor
        {
            get
            {
                return mouseAcceleration;
            }
            set
            {
                mouseAcceleration = value; 
                mouseAccelRK.Value = value;
            }
        }

        public int MouseMaxSpeed
        {
            get
            {
                return mouseMaxSpeed;
            }
            set
            {
                mouseMaxSpeed = value;
                mouseMaxSpeedRK.Value = value;
            }
        }

        public bool SetRRParams
        {
            get
            {
                return setRRConfigParams;
            }
            set
            {
                setRRConfigParams = value;
                setRRConfigRK.Value = value;
            }
        }

        /// <summary>
        /// Needs LoadRRParams first, since only that method assigns rrMinPauseRK.
        /// </summary>
        public double RRMinPauseValue
        {
            get
            {
                return minPauseValue;
            }
            set
            {                 
                minPauseValue = value;
                rrMinPauseRK.Value = value;
            }
        }

        public double RRLengthDeltaValue
        {
            get
            {
                return lengthDeltaValue;
            }
            set
            {
                lengthDeltaValue = value;
                rrLengthDeltaRK.Value = value;
            }
        }

        public int RRMaxLengthsValue
        {
            get { return maxLengthsValue; }
            set
            {
                maxLengthsValue = value;
                rrMaxLengthsRK.Value = value;
            }
        }

        /// <summary>
        /// Writes the enum name, the same form that Load parses.
        /// </summary>
        public MacroOrdering MacroOrdering
        {
            get
            {
                return macroOrdering;
            }
            set
            {
                macroOrdering = value;
                macroOutputRK.Value = value.ToString();
            }
        }

        /// <summary>
        /// Reads the ConfigValue on every call instead of a field, so it always returns what is
        /// stored.
        /// </summary>
        public string RemoteServer
        {
            get
            {
                return remoteServerRK.Value.ToString();
            }
            set
            {
                remoteServerRK.Value = value;
            }
        }

        public int RemotePort
        {
            get
            {
                return remotePortRK.IntValue;
            }
            set
            {
                remotePortRK.Value = value;
            }
        }

        public int LocalPort
        {
            get
            {
                return localPortRK.IntValue;
            }
            set
            {
                localPortRK.Value = value;
            }
        }

        /// <summary>
        /// Writes the strings "True" or "False", the same form Load gives as the boolean defaults.
        /// </summary>
        public bool DoListen
        {
            get { return doListenRK.BooleanValue; }
            set
            {
                if (value)
                    doListenRK.Value = "True";
                else
                    doListenRK.Value = "False";
            }
        }

        public bool DoConnect
        {
            get { return doConnectRK.BooleanValue; }
            set
            {
                if (value)
                    doConnectRK.Value = "True";
                else
                    doConnectRK.Value = "False";
            }
        }
    }
}
