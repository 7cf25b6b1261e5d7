using System;
using System.IO;
using System.Linq;
using ObvaRo.FlashLib;
using ObvaRo.FlashLib.FirmwareService;

namespace FlashLibExample
{
    /// <summary>
    /// Lists the devices found; then, on the device named first, runs each operation named after it:
    ///   FlashLibExample DEVICE [module=N] info ti write-image:N:FILE read-image:N:FILE erase:N
    ///       write-config:FILE[:raw] read-config:FILE[:raw] write-data:OFFSET:FILE write-web:FILE
    ///       write-hex:FILE reset[:factory]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var devices = new DeviceService();
            foreach (var device in devices.FindDevices())
                Console.WriteLine("Found {0}", device);
            // With no arguments only the device list is printed, and the exit code is 0.
            if (args.Length == 0)
                return 0;
            var location = devices.FindDeviceByName(args[0]);
            if (location == null)
            {
                Console.WriteLine("No device named {0}.", args[0]);
                // Exit code 1 is used only for an unknown device; failed operations still end with
                // 0.
                return 1;
            }
            var operations = args.Skip(1).ToList();
            var target = new ModuleTarget();
            // module= is recognised only as the first operation. "module=3" targets module 3,
            // since Substring(7) skips "module=".
            if (operations.Count > 0 && operations[0].StartsWith("module="))
            {
                target = new ModuleTarget { IsTarget = true, ModuleId = int.Parse(operations[0].Substring(7)) };
                operations.RemoveAt(0);
            }
            // The service is disposed only after every operation has run.
            using (var service = FirmwareServiceFactory.CreateFirmwareService(location, target))
            {
                Console.WriteLine("Target: {0}", service.TargetDescription);
                foreach (var operation in operations)
                {
                    // Fields are split on every ':', so a FILE field cannot itself contain ':'.
                    var a = operation.Split(':');
                    Console.Write("{0}: ", a[0]);
                    // A failed operation, including one with missing fields, is reported and the
                    // remaining operations still run.
                    try
                    {
                        switch (a[0])
                        {
                            case "info":
                                Console.WriteLine(service.GetFlashInfo());
                                break;
                            case "ti":
                                Console.WriteLine(service.GetTiCcFirmwareInfo());
                                break;
                            case "write-image":
                                using (var file = File.OpenRead(a[2]))
                                    service.WriteImage(int.Parse(a[1]), file, n => Console.Write("{0} ", n));
                                Console.WriteLine("written.");
                                break;
                            case "read-image":
                                using (var file = File.Create(a[2]))
                                    service.ReadImage(int.Parse(a[1]), file);
                                // The size is read after the using block has closed the file.
                                Console.WriteLine("{0} bytes read.", new FileInfo(a[2]).Length);
                                break;
                            case "erase":
                                Console.WriteLine(service.Erase(int.Parse(a[1])));
                                break;
                            case "write-config":
                                using (var file = File.OpenRead(a[1]))
                                    service.WriteConfig(file, a.Length < 3);
                                Console.WriteLine("written.");
                                break;
                            case "read-config":
                                using (var file = File.Create(a[1]))
                                    service.ReadConfig(file, a.Length < 3);
                                Console.WriteLine("{0} bytes read.", new FileInfo(a[1]).Length);
                                break;
                            case "write-data":
                                using (var file = File.OpenRead(a[2]))
                                    service.WriteData(file, uint.Parse(a[1]));
                                Console.WriteLine("written.");
                                break;
                            case "write-web":
                                using (var file = File.OpenRead(a[1]))
                                    service.WriteWebData(file);
                                Console.WriteLine("written.");
                                break;
                            case "write-hex":
                                using (var file = File.OpenText(a[1]))
                                    service.WriteHex(file);
                                Console.WriteLine("written.");
                                break;
                            case "reset":
                                // A factory reset happens only when the second field is exactly
                                // "factory".
                                Console.WriteLine(service.SoftReset(a.Length > 1 && a[1] == "factory"));
                                break;
                            default:
                                Console.WriteLine("unknown operation.");
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("failed: {0}", ex.Message);
                    }
                }
            }
            return 0;
        }
    }
}
