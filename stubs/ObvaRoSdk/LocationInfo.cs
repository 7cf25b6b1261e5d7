// Stand-in for the maker's device SDK: where a device is found, and the simulated devices behind it.
// Which devices exist is read from the file named by OBVARO_DEVICES, one device a line:
//   kind name [key=value ...]   kind: irnetbox | xmos | rrx | rr3
// keys: ip (irnetbox), mk=3|4 (irnetbox), device (xmos), flashid, version, summary=json|binary|old,
// modules (how many plug-in modules it hosts), ti (a module's two firmware bytes in hex), signals (the
// file of signals an input device receives, instead of OBVARO_SIGNALS).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObvaRo.Module;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.USB.Xmos;

namespace ObvaRo
{
    public class LocationInfo
    {
        [Flags]
        public enum ObvaRoType
        {
            RR3 = 4,
            IRNB_MK3 = 8,
            IRNB_MK4 = 16,
            XMOS_USB = 32,
            RRX = 256,
        }

        private static readonly Dictionary<string, LocationInfo> known = new Dictionary<string, LocationInfo>();
        private IObvaRo device;

        internal string Kind { get; private set; }
        internal Dictionary<string, string> Options { get; private set; }

        public string Name { get; private set; }
        public ObvaRoType RRType { get; private set; }

        public static bool IsMKIII(ObvaRoType type) { return type == ObvaRoType.IRNB_MK3; }
        public static bool IsMKIV(ObvaRoType type) { return type == ObvaRoType.IRNB_MK4; }
        public static bool IsObvaRoX(ObvaRoType type) { return type == ObvaRoType.RRX; }

        /// <summary>
        /// One device object per location, kept for the life of the process like the unit itself.
        /// </summary>
        public IObvaRo GetObvaRo()
        {
            lock (this)
            {
                if (device == null)
                {
                    switch (Kind)
                    {
                        case "irnetbox": device = new ObvaRo4IPStreamIO(this); break;
                        case "xmos": device = new ModuleAdaptor(this); break;
                        case "rrx": device = new ObvaRoXUsbDevice(this); break;
                        default: device = new ObvaRo3Device(this); break;
                    }
                }
                return device;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Name, RRType);
        }

        /// <summary>
        /// The simulated devices of the OBVARO_DEVICES file, optionally of one kind.
        /// </summary>
        internal static List<LocationInfo> Simulated(string kind = null)
        {
            var file = Environment.GetEnvironmentVariable("OBVARO_DEVICES");
            var result = new List<LocationInfo>();
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return result;
            foreach (var line in File.ReadAllLines(file))
            {
                var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2 || words[0].StartsWith("#") || (kind != null && words[0] != kind))
                    continue;
                lock (known)
                {
                    LocationInfo li;
                    if (!known.TryGetValue(words[1], out li))
                    {
                        var options = words.Skip(2).Select(w => w.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
                        li = Create(words[0], options);
                        li.Kind = words[0];
                        li.Name = words[1];
                        li.Options = options;
                        known.Add(li.Name, li);
                    }
                    result.Add(li);
                }
            }
            return result;
        }

        private static LocationInfo Create(string kind, Dictionary<string, string> options)
        {
            switch (kind)
            {
                case "irnetbox":
                    string ip;
                    options.TryGetValue("ip", out ip);
                    return new ObvaRo4IpLocationInfo
                    {
                        IPAddress = System.Net.IPAddress.Parse(ip ?? "127.0.0.1"),
                        RRType = options.ContainsKey("mk") && options["mk"] == "3" ? ObvaRoType.IRNB_MK3 : ObvaRoType.IRNB_MK4
                    };
                case "xmos":
                    string deviceName;
                    options.TryGetValue("device", out deviceName);
                    return new XmosUsbLocationInfo { DeviceName = deviceName, RRType = ObvaRoType.XMOS_USB };
                case "rrx":
                    return new LocationInfo { RRType = ObvaRoType.RRX };
                case "rr3":
                    return new LocationInfo { RRType = ObvaRoType.RR3 };
            }
            throw new Exception("Unknown simulated device kind: " + kind);
        }
    }

    public interface IObvaRo : IDisposable
    {
        LocationInfo LocationInformation { get; }
        void Connect();
        void Disconnect();
        bool IsConnected();
    }

    public class DeviceInfo
    {
        public enum MicroTypeEnum
        {
            PIC,
            XMOS,
            TIVA,
            GNUEABI,
        }
    }

    public class ProductDescriptor
    {
        public enum ProductId
        {
            FTUSB = 1,
            USBADP = 2,
            RF4CE = 3,
            IRNB4 = 4,
            BTXDUAL = 5,
            RRX = 6,
        }

        public ProductId Pid { get; set; }
        public Version Version { get; set; }
    }
}
