/*
 * Builds a FirmwareService for a located device. The device is wrapped in an RrClient for the
 * given module target, and the returned service owns that client.
 */
namespace ObvaRo.FlashLib.FirmwareService
{
   public class FirmwareServiceFactory
   {
      public static FirmwareService CreateFirmwareService(LocationInfo locationInfo)
      {
         // The default target has IsTarget false, so commands go to the device itself.
         return CreateFirmwareService(locationInfo, new ModuleTarget());
      }

      public static FirmwareService CreateFirmwareService(LocationInfo locationInfo, ModuleTarget moduleTarget)
      {
         var device = locationInfo.GetObvaRo();
         if (device is ObvaRo.ObvaRo4.StreamIO.X.ObvaRoXUsbDevice)
         {
            // USB X devices are swapped for their ObvaRoX instance before the client wraps them.
            device = ObvaRo.ObvaRo4.StreamIO.X.ObvaRoX.GetInstance(device as ObvaRo.ObvaRo4.StreamIO.X.ObvaRoXUsbDevice);
         }

         return new FirmwareService(new RrClient(device as ObvaRo.RRSystem.FlashLib.IFlashLibDevice, moduleTarget));
      }
   }
}
