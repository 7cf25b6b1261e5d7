/*
 * Sends native flash commands either to a device directly or to one of its modules, and returns
 * every reply as an NResponse. Write opens the connection on first use. Only if it had to open the
 * connection does Dispose later disconnect and dispose the device; otherwise the caller's
 * connection is left alone. Module commands are asynchronous: Write registers a reply handler,
 * sends, and blocks on an event until the handler fills in the response or the timeout passes.
 */
namespace ObvaRo.FlashLib
{
   using System;
   using System.Threading;
   using ObvaRo.Module;
   using ObvaRo.ObvaRo4.StreamIO;
   using ObvaRo.USB.Xmos;
   using RRSystem.FlashLib;
   using System.Linq;
   using FirmwareService;
   using ObvaRo.ObvaRo4.StreamIO.IP;
   using ObvaRo.ObvaRo4.StreamIO.X;


   public class RrClient : IDisposable
   {
      private readonly IFlashLibDevice flashLibDevice;
      private readonly IModuleHost moduleHost;
      private readonly ModuleTarget moduleTarget;
      /// <summary>
      /// Set once this client opens the connection itself and never cleared; it decides whether
      /// Dispose tears the device down.
      /// </summary>
      private bool manageConnection;
      /// <summary>
      /// How long a module command waits for its reply, in milliseconds.
      /// </summary>
      private const int moduleReplyTimeout = 10000;

      public RrClient(IFlashLibDevice flashLibDevice, ModuleTarget moduleTarget)
      {
         this.flashLibDevice = flashLibDevice;
         this.moduleTarget = moduleTarget;
         this.moduleHost = flashLibDevice as IModuleHost;

         // A module target needs a device that also acts as a module host; otherwise construction
         // fails at once.
         if (this.moduleHost == null && moduleTarget.IsTarget)
         {
            throw new Exception("The ObvaRo device does not support modules.");
         }
      }

      public void Dispose()
      {
         if (!this.manageConnection)
         {
            return;
         }

         this.Disconnect();
         var obvaRo = this.flashLibDevice as IObvaRo;
         if (obvaRo != null)
         {
            obvaRo.Dispose();
         }
      }

      /// <summary>
      /// Only devices that expose IObvaRo are connected here; others are used as given.
      /// </summary>
      private void Connect()
      {
         var rr = this.flashLibDevice as IObvaRo;
         if (rr != null && !rr.IsConnected())
         {
            rr.Connect();
            this.manageConnection = true;
         }
      }

      private void Disconnect()
      {
         var obvaRo = this.flashLibDevice as IObvaRo;
         if (obvaRo != null)
         {
            obvaRo.Disconnect();
         }
      }

      public string TargetDescription
      {
         get
         {
            var desc = "UNKNOWN";

            // Device kinds not matched below are described as UNKNOWN; with a module target, the
            // module ID is prefixed to the text.
            if (this.flashLibDevice is ObvaRo4IPStreamIO)
            {
               ObvaRo4IpLocationInfo ipInfo = (ObvaRo4IpLocationInfo)((ObvaRo4IPStreamIO)this.flashLibDevice).LocationInformation;
               desc = string.Format("{0} '{1}' at {2}", ipInfo.RRType, ipInfo.Name, ipInfo.IPAddress);
            }
            else if (this.flashLibDevice is ModuleAdaptor)
            {
               var usbInfo = ((ModuleAdaptor)this.flashLibDevice).LocationInformation;
               desc = string.Format("{0} '{1}'", usbInfo.RRType, usbInfo.Name);
            }
            else if (this.flashLibDevice is ObvaRoX)
            {
               ObvaRoX rrx = (ObvaRoX)this.flashLibDevice;
               desc = string.Format("{0} '{1}'", rrx.LocationInformation.RRType, rrx.LocationInformation.Name);
            }
            if (moduleTarget.IsTarget)
            {
               return string.Format("Module {0} on {1}", moduleTarget.ModuleId, desc);
            }
            else
            {
               return desc;
            }
         }
      }

      public ModuleTarget ModuleTarget
      {
         get
         {
            return this.moduleTarget;
         }
      }

      public IFlashLibDevice ObvaRo
      {
         get { return this.flashLibDevice; }
      }

      public NResponse Write(NativeMessageType command, byte[] data = null)
      {
         if (data == null)
         {
            data = new byte[] { };
         }

         this.Connect();                  // Guarantee that we're connected.
         NResponse response = null;

         if (moduleTarget.IsTarget)
         {
            // Send a command to a module.
            using var moduleReadWait = new ManualResetEvent(false);
            int moduleId = Convert.ToInt32(moduleTarget.ModuleId);

            this.moduleHost.ModuleHostProtocolHandler.AddModuleMessageHandler(moduleId, modResp =>
            {
               // On success, byte 2 of the module reply is the status and the payload starts at
               // byte 3; otherwise only Error is set.
               if (modResp.Status == ModuleResponse.StatusEnum.STATUS_OK)
               {
                  response = new NResponse { Status = modResp.Data.Skip(2).First(), Data = modResp.Data.Skip(3).ToArray() };
               }
               else
               {
                  response = new NResponse { Error = (int)modResp.Status };
               }

               moduleReadWait.Set();
            });

            this.moduleHost.ModuleHostProtocolHandler.SendNativeModuleMessage(moduleId, command, data);
            // A module that does not reply in time is reported rather than waited for forever.
            bool replied = moduleReadWait.WaitOne(moduleReplyTimeout);

            // Called whether or not the module replied, and before the timeout is raised.
            this.moduleHost.ModuleHostProtocolHandler.AddIncomingMessageHandler();
            if (!replied)
            {
               throw new Exception("No reply from module " + moduleId + ".");
            }
         }
         else
         {
            // For direct device commands, the reply's message type serves as Status.
            var result = this.flashLibDevice.SendNativeCommand(command, data, true);
            response = new NResponse { Status = result.nativeMsgType, Data = result.data };
         }
         // A failed module status becomes an exception here, so callers only ever receive replies
         // with Error 0.
         if (response.Error != 0)
         {
            throw new Exception("Error from module: " + (ModuleResponse.StatusEnum)((byte)response.Error));
         }

         return response;
      }

      /// <summary>
      /// Restarts the target, into its factory image when asked; true when the target accepted.
      /// </summary>
      public bool SoftReset(bool factory)
      {
         return this.Write(NativeMessageType.SoftReset, new[] { (byte)(factory ? 1 : 0) }).Status == (int)FlashLibResult.Message.Success;
      }
   }
}
