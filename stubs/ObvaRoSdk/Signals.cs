// Stand-in for the maker's device SDK: IR signals, the signal database that decodes them, and keys.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ObvaRo.AVDeviceMngmt.Decode.Decoders.XMP1;
using ObvaRo.IR;

namespace ObvaRo.IR
{
    [XmlInclude(typeof(ModulatedSignal))]
    public abstract class IRPacket
    {
        public string Name { get; set; }
    }

    public class ModulatedSignal : IRPacket
    {
        /// <summary>XMP-1 packets carry this marker, then registration number, key data and modifiers.</summary>
        internal static readonly byte[] Xmp1Marker = { 0x58, 0x4D, 0x50, 0x31 };

        public byte[] SigData { get; set; }

        internal static ModulatedSignal FromXmp1(int regNumber, int keyData, XMP1SignalKey.KeyModifier modifiers)
        {
            return new ModulatedSignal { SigData = Xmp1Marker.Concat(new[] { (byte)regNumber, (byte)keyData, (byte)modifiers }).ToArray() };
        }

        internal static byte[] FromHex(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}

namespace ObvaRo.AVDeviceMngmt
{
    public class AVDevice
    {
        public enum AVDeviceType
        {
            ObvaRo3,
        }

        public AVDevice()
        {
            Signals = new List<IRPacket>();
        }

        public AVDevice(string name, AVDeviceType deviceType) : this()
        {
            Name = name;
            DeviceType = deviceType;
        }

        public string Name { get; set; }
        public AVDeviceType DeviceType { get; set; }
        public List<IRPacket> Signals { get; set; }

        /// <summary>
        /// With checkForDuplicates, a signal whose name is taken is refused.
        /// </summary>
        public void AddSignal(IRPacket signal, bool checkForDuplicates)
        {
            if (checkForDuplicates && GetSignal(signal.Name) != null)
                throw new Exception("A signal named " + signal.Name + " already exists for " + Name + ".");
            Signals.Add(signal);
        }

        public IRPacket GetSignal(string name)
        {
            return Signals.LastOrDefault(s => s.Name == name);
        }

        public void RemoveSignal(string name)
        {
            Signals.RemoveAll(s => s.Name == name);
        }
    }

    public class AVDeviceDB
    {
        private Dictionary<string, SignalKey> decoder;

        public AVDeviceDB()
        {
            AVDevices = new List<AVDevice>();
        }

        public List<AVDevice> AVDevices { get; set; }

        [XmlIgnore]
        public TextWriter DecoderLogOutput { get; set; }

        [XmlIgnore]
        public bool DecoderLogEnabled { get; set; }

        public AVDevice GetAVDevice(string name)
        {
            return AVDevices.FirstOrDefault(d => d.Name == name);
        }

        public void AddAVDevice(AVDevice device)
        {
            if (GetAVDevice(device.Name) != null)
                throw new Exception("A device named " + device.Name + " already exists.");
            AVDevices.Add(device);
        }

        /// <summary>
        /// Fixes the decoder on the signals held now; without it each decode looks at the current ones.
        /// </summary>
        public void CreateDecoder()
        {
            decoder = BuildDecoder();
        }

        private Dictionary<string, SignalKey> BuildDecoder()
        {
            var lookup = new Dictionary<string, SignalKey>();
            foreach (var device in AVDevices)
                foreach (var signal in device.Signals.OfType<ModulatedSignal>())
                    lookup[Convert.ToBase64String(signal.SigData)] = new SignalKey(device, signal);
            return lookup;
        }

        /// <summary>
        /// The key of the stored signal whose data matches the packet's, the packet's own key for
        /// XMP-1, or null when nothing matches.
        /// </summary>
        public SignalKey DecodeSignal(IRPacket packet)
        {
            var data = (packet as ModulatedSignal)?.SigData;
            if (data == null || data.Length == 0)
                throw new ArgumentException("The signal holds no data.");
            SignalKey key;
            if (data.Length == 7 && data.Take(4).SequenceEqual(ModulatedSignal.Xmp1Marker))
                key = new XMP1SignalKey(data[4], data[5], (XMP1SignalKey.KeyModifier)data[6]);
            else
                (decoder ?? BuildDecoder()).TryGetValue(Convert.ToBase64String(data), out key);
            if (DecoderLogEnabled && DecoderLogOutput != null)
            {
                DecoderLogOutput.WriteLine("{0} ({1} bytes): {2}", BitConverter.ToString(data), data.Length, key == null ? "no match" : key.ToString());
                DecoderLogOutput.Flush();
            }
            return key;
        }
    }

    /// <summary>
    /// Identifies a signal by the names of its device and signal; keys compare by value.
    /// </summary>
    public class SignalKey
    {
        protected SignalKey()
        {
        }

        public SignalKey(AVDevice device, IRPacket signal)
        {
            DeviceName = device.Name;
            SignalName = signal.Name;
        }

        public string DeviceName { get; protected set; }
        public string SignalName { get; protected set; }

        public override bool Equals(object obj)
        {
            var other = obj as SignalKey;
            return other != null && other.GetType() == GetType() && other.ToString() == ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return DeviceName + ": " + SignalName;
        }
    }

    public class NamedSignalKey : SignalKey
    {
        public NamedSignalKey(string remoteName, string buttonName)
        {
            DeviceName = remoteName;
            SignalName = buttonName;
        }
    }
}

namespace ObvaRo.AVDeviceMngmt.Decode
{
    /// <summary>
    /// Decodes signals of an outside application into named keys.
    /// </summary>
    public interface INamedSignalDecoder
    {
    }
}

namespace ObvaRo.AVDeviceMngmt.Decode.Decoders.XMP1
{
    public class XMP1SignalKey : ObvaRo.AVDeviceMngmt.SignalKey
    {
        [Flags]
        public enum KeyModifier
        {
            NONE = 0,
            SHIFT = 1,
            CTRL = 2,
            ALT = 4,
        }

        public XMP1SignalKey(int regNumber, int keyData, KeyModifier modifiers)
        {
            RegNumber = regNumber;
            KeyData = keyData;
            Modifiers = modifiers;
            DeviceName = "XMP-1 " + regNumber;
            SignalName = modifiers == KeyModifier.NONE ? keyData.ToString() : string.Format("{0} <{1}>", keyData, modifiers);
        }

        public int RegNumber { get; private set; }
        public int KeyData { get; private set; }
        public KeyModifier Modifiers { get; private set; }
    }
}
