/*
 * Discovers devices by calling, through reflection, a public static parameterless FindDevices
 * method on each of three transport types in parallel, then merges the results into one list. The
 * first call caches that list, and the lookups by name and by device name search it. The IP lookup
 * goes straight to the IP stream type and does not use the cache.
 */
using ObvaRo.FlashLib.Flash;
using ObvaRo.Module;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.USB.Xmos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ObvaRo.FlashLib
{
    public class DeviceService
    {
        /// <summary>
        /// Filled by the first successful FindDevices call and never reset here, so this instance
        /// does not see devices found later.
        /// </summary>
        private IList<LocationInfo> devices = null;

        public IList<LocationInfo> FindDevices()
        {
            if (devices != null)
            {
                return devices;
            }

            List<Type> types = new List<Type>();
            types.Add(typeof(ObvaRo4IPStreamIO));
            types.Add(typeof(ModuleAdaptor));
            types.Add(typeof(ObvaRoXUsbDevice));

            var deviceList = new List<LocationInfo>();
            var tasks = new List<Task<object>>();

            foreach (var type in types)
            {
                // Only a public static overload with no parameters qualifies; a type without one
                // is skipped.
                var findDevicesMethodInfo = type.GetMethod("FindDevices", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, null, new Type[0], null);

                if (findDevicesMethodInfo != null)
                {
                    Func<object> function = () => findDevicesMethodInfo.Invoke(null, null);

                    tasks.Add(Task.Run<object>(function));
                }
            }

            // Blocks until every probe finishes; a probe that throws surfaces here as an
            // AggregateException, and nothing is cached.
            Task.WaitAll(tasks.ToArray());

            // Results that are not a List<LocationInfo>, including null returns, are dropped by
            // OfType.
            foreach (var list in tasks.Select(task => task.Result).OfType<List<LocationInfo>>())
            {
                deviceList.AddRange(list);
            }

            devices = deviceList;
            return devices;
        }

        public LocationInfo FindDeviceAtIp(IPAddress ipAddress)
        {
            return ObvaRo4IPStreamIO.GetLocationInfoFromIpAddress(ipAddress, true);
        }

        public LocationInfo FindDeviceByName(string name)
        {
            // Returns null when no device has that name.
            return FindDevices().FirstOrDefault(d => d.Name == name);
        }
                
        public LocationInfo FindDeviceByDeviceName(string deviceName)
        {
            // Only XmosUsbLocationInfo entries are compared; other entries are filtered out before
            // matching.
            return FindDevices().OfType<XmosUsbLocationInfo>().FirstOrDefault(d => d.DeviceName == deviceName);
        }
    }
}
