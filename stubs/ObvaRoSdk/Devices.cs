// Stand-in for the maker's device SDK: the simulated units behind each kind of location.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ObvaRo.Module;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.RRSystem.FlashLib;

namespace ObvaRo.ObvaRo4
{
    public interface IObvaRo4 : IObvaRo
    {
    }

    public interface IObvaRo4_IV : IObvaRo4
    {
        void DisplayText(string text);
    }
}

namespace ObvaRo.ObvaRo4.StreamIO
{
    /// <summary>
    /// A simulated unit: its connection and its flash.
    /// </summary>
    public abstract class ObvaRo4StreamIO : IObvaRo, IFlashLibDevice
    {
        private bool connected;

        protected ObvaRo4StreamIO(LocationInfo location, SimulatedFlash flash = null)
        {
            LocationInformation = location;
            Flash = flash ?? new SimulatedFlash(location.Options);
        }

        public LocationInfo LocationInformation { get; private set; }
        public SimulatedFlash Flash { get; private set; }

        public void Connect() { connected = true; }
        public void Disconnect() { connected = false; }
        public bool IsConnected() { return connected; }
        public void Dispose() { Disconnect(); }

        public NativeMessage SendNativeCommand(NativeMessageType command, byte[] data, bool waitForResponse)
        {
            if (!connected)
                throw new Exception(LocationInformation.Name + " is not connected.");
            return Flash.Handle(command, data);
        }
    }

    /// <summary>
    /// A unit that hosts plug-in modules, each a flash of its own, reached through the protocol handler.
    /// </summary>
    public abstract class ModuleHostStreamIO : ObvaRo4StreamIO, IModuleHost
    {
        protected ModuleHostStreamIO(LocationInfo location) : base(location)
        {
            string count;
            int modules = location.Options.TryGetValue("modules", out count) ? int.Parse(count) : 0;
            Modules = Enumerable.Range(0, modules).Select(i => new SimulatedFlash(location.Options)).ToList();
            ModuleHostProtocolHandler = new ModuleHostProtocolHandler(this);
        }

        public List<SimulatedFlash> Modules { get; private set; }
        public ModuleHostProtocolHandler ModuleHostProtocolHandler { get; private set; }
    }
}

namespace ObvaRo.ObvaRo4.StreamIO.IP
{
    public class ObvaRo4IpLocationInfo : LocationInfo
    {
        public IPAddress IPAddress { get; set; }
    }

    /// <summary>
    /// A network unit (MK-III or MK-IV) at an address on this machine.
    /// </summary>
    public class ObvaRo4IPStreamIO : ModuleHostStreamIO, IObvaRo4_IV
    {
        public ObvaRo4IPStreamIO(LocationInfo location) : base(location)
        {
        }

        public string DisplayedText { get; private set; }

        public void DisplayText(string text)
        {
            DisplayedText = text;
        }

        public static List<LocationInfo> FindDevices()
        {
            return LocationInfo.Simulated("irnetbox");
        }

        public static LocationInfo GetLocationInfoFromIpAddress(IPAddress address, bool query)
        {
            return FindDevices().OfType<ObvaRo4IpLocationInfo>().FirstOrDefault(li => li.IPAddress.Equals(address));
        }
    }
}

namespace ObvaRo.USB.Xmos
{
    public class XmosUsbLocationInfo : LocationInfo
    {
        public string DeviceName { get; set; }
    }
}

namespace ObvaRo.Module
{
    /// <summary>
    /// A USB adaptor that hosts plug-in modules.
    /// </summary>
    public class ModuleAdaptor : ModuleHostStreamIO
    {
        public ModuleAdaptor(LocationInfo location) : base(location)
        {
        }

        public static List<LocationInfo> FindDevices()
        {
            return LocationInfo.Simulated("xmos");
        }
    }

    public interface IModuleHost
    {
        ModuleHostProtocolHandler ModuleHostProtocolHandler { get; }
    }

    /// <summary>
    /// Routes a native command to one module; its reply carries the module id, the command, the
    /// status and then the payload.
    /// </summary>
    public class ModuleHostProtocolHandler
    {
        private readonly ModuleHostStreamIO host;
        private readonly Dictionary<int, Action<ModuleResponse>> handlers = new Dictionary<int, Action<ModuleResponse>>();

        public ModuleHostProtocolHandler(ModuleHostStreamIO host)
        {
            this.host = host;
        }

        public void AddModuleMessageHandler(int moduleId, Action<ModuleResponse> handler)
        {
            handlers[moduleId] = handler;
        }

        public void AddIncomingMessageHandler()
        {
            handlers.Clear();
        }

        public void SendNativeModuleMessage(int moduleId, NativeMessageType command, byte[] data)
        {
            if (!host.IsConnected())
                throw new Exception(host.LocationInformation.Name + " is not connected.");
            Action<ModuleResponse> handler;
            if (!handlers.TryGetValue(moduleId, out handler))
                return;
            if (moduleId < 0 || moduleId >= host.Modules.Count)
            {
                handler(new ModuleResponse { Status = ModuleResponse.StatusEnum.STATUS_NO_MODULE });
                return;
            }
            var reply = host.Modules[moduleId].Handle(command, data);
            handler(new ModuleResponse
            {
                Status = ModuleResponse.StatusEnum.STATUS_OK,
                Data = new[] { (byte)moduleId, (byte)command, (byte)reply.nativeMsgType }.Concat(reply.data).ToArray()
            });
        }
    }

    public class ModuleResponse
    {
        public enum StatusEnum : byte
        {
            STATUS_OK = 0,
            STATUS_NO_MODULE = 1,
        }

        public StatusEnum Status { get; set; }
        public byte[] Data { get; set; }
    }

    public class ModuleFactory
    {
        public enum ModuleType
        {
            None,
            RF4CE,
            Bluetooth,
        }
    }
}

namespace ObvaRo.ObvaRo4.StreamIO.X
{
    /// <summary>
    /// The USB side of an X unit; FlashLib and input go through its ObvaRoX instance.
    /// </summary>
    public class ObvaRoXUsbDevice : ObvaRo4StreamIO
    {
        public ObvaRoXUsbDevice(LocationInfo location) : base(location)
        {
        }

        public static List<LocationInfo> FindDevices()
        {
            return LocationInfo.Simulated("rrx");
        }
    }

    /// <summary>
    /// An X unit: an input device with a flash and an LED.
    /// </summary>
    public class ObvaRoX : ObvaRo3Device, IObvaRo4
    {
        private static readonly Dictionary<ObvaRoXUsbDevice, ObvaRoX> instances = new Dictionary<ObvaRoXUsbDevice, ObvaRoX>();

        private ObvaRoX(ObvaRoXUsbDevice usbDevice) : base(usbDevice.LocationInformation, usbDevice.Flash)
        {
        }

        public static ObvaRoX GetInstance(ObvaRoXUsbDevice usbDevice)
        {
            lock (instances)
            {
                ObvaRoX x;
                if (!instances.TryGetValue(usbDevice, out x))
                    instances.Add(usbDevice, x = new ObvaRoX(usbDevice));
                return x;
            }
        }

        /// <summary>
        /// The simulated unit has no LED to light.
        /// </summary>
        public void SetLedColor(int red, int green, int blue)
        {
        }
    }
}
