using ObvaRo.ObvaRo4.StreamIO.X;

namespace ObvaRo.FlashLib.FirmwareService
{
    /// <summary>
    /// Creates a service for a location, targeting the device itself unless a module target is
    /// given.
    /// </summary>
    public class FirmwareServiceFactory
    {
        public static FirmwareService CreateFirmwareService(LocationInfo locationInfo)
        {
            return CreateFirmwareService(locationInfo, new ModuleTarget());
        }

        public static FirmwareService CreateFirmwareService(LocationInfo locationInfo, ModuleTarget moduleTarget)
        {
            var device = locationInfo.GetObvaRo();
            // USB X devices are wrapped in their ObvaRoX instance.
            if (device is ObvaRoXUsbDevice)
               device = ObvaRoX.GetInstance(device as ObvaRoXUsbDevice);

            // Devices that are not IFlashLibDevice are passed through as null.
            return new FirmwareService(new RrClient(device as RRSystem.FlashLib.IFlashLibDevice, moduleTarget));
        }
    }
}
