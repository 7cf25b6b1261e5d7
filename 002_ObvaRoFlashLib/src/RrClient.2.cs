using System;
using System.Threading;
using ObvaRo.Module;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.USB.Xmos;
using ObvaRo.RRSystem.FlashLib;
using System.Linq;
using ObvaRo.FlashLib.FirmwareService;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;

namespace ObvaRo.FlashLib
{
    /// <summary>
    /// Represents a connection to a ObvaRo device.
    /// </summary>
    public class RrClient : IDisposable
    {
        private readonly IFlashLibDevice flashLibDevice;
        private readonly IModuleHost moduleHost;

        private readonly ModuleTarget moduleTarget;
        /// <summary>
        /// True only if this client opened the connection; Dispose checks it.
        /// </summary>
        private bool manageConnection;

        /// <summary>
        /// Creates a new instance of RrClient.
        /// </summary>
        /// <param name="flashLibDevice">A device which can be flashed.</param>
        public RrClient(IFlashLibDevice flashLibDevice, ModuleTarget moduleTarget)
        {
            this.flashLibDevice = flashLibDevice;
            this.moduleHost = flashLibDevice as IModuleHost;
            this.moduleTarget = moduleTarget;

            // Targeting a module requires a device that can host modules.
            if (this.moduleHost == null && moduleTarget.IsTarget)
            {
                throw new Exception("The ObvaRo device does not support modules.");
            }
        }

        /// <summary>
        /// Releases the resources used by the RRFlashLib.
        /// </summary>
        public void Dispose()
        {
            // Connections opened by someone else are left open.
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
        /// Connects to the ObvaRo device if not already connected.
        /// </summary>
        private void Connect()
        {
           var obvaRo = this.flashLibDevice as IObvaRo;
           if (obvaRo != null && !obvaRo.IsConnected())
           {
               obvaRo.Connect();
               // Marks the connection as owned by this client so that Dispose closes it.
               this.manageConnection = true;
           }
        }

        /// <summary>
        /// Disconnects from the ObvaRo device.
        /// </summary>
        private void Disconnect()
        {
           var obvaRo = this.flashLibDevice as IObvaRo;
           if (obvaRo != null)
              obvaRo.Disconnect();
        }

        /// <summary>
        /// Returns a string which describes the target system.
        /// </summary>
        /// <remarks>Primarily used in the UI to clearly identify the connected device.</remarks>
        public string TargetDescription
        {
           get
           {
              string desc = "UNKNOWN";

              // Each known device type has its own location info; any other type keeps "UNKNOWN".
              ObvaRo4IPStreamIO device = this.flashLibDevice as ObvaRo4IPStreamIO;
              if (device != null)
              {
                 ObvaRo4IpLocationInfo info = (ObvaRo4IpLocationInfo)device.LocationInformation;
                 desc = string.Format("{0} '{1}' at {2}", info.RRType, info.Name, info.IPAddress);
              }
              else if (this.flashLibDevice is ModuleAdaptor)
              {
                 var info = ((ModuleAdaptor)this.flashLibDevice).LocationInformation;
                 desc = string.Format("{0} '{1}'", info.RRType, info.Name);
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

        /// <summary>
        /// Returns the device's module target.
        /// </summary>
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

        /// <summary>
        /// Calls ObvaRoDevice.SendNativeCommand, but provides module support.
        /// </summary>
        public NResponse Write(NativeMessageType command, byte[] data = null)
        {
           // Null data is treated as an empty payload.
           data = data ?? new byte[] { };

           this.Connect();                  // Guarantee that we're connected.

           // Either send a command to the device itself or to a module.
           NResponse response = null;
           if (moduleTarget.IsTarget)
           {
              ManualResetEvent moduleReadWait = new ManualResetEvent(false);
              // A null ModuleId converts to 0.
              int moduleId = Convert.ToInt32(moduleTarget.ModuleId);

              this.moduleHost.ModuleHostProtocolHandler.AddModuleMessageHandler(moduleId, modResp =>
              {
                 if (modResp.Status == ModuleResponse.StatusEnum.STATUS_OK)
                 {
                    // A module reply gives the status at byte 2 and the payload from byte 3; fewer
                    // than three bytes makes First throw.
                    response = new NResponse { Status = modResp.Data.Skip(2).First(), Data = modResp.Data.Skip(3).ToArray() };
                 }
                 else
                 {
                    response = new NResponse { Error = (int)modResp.Status };
                 }

                 moduleReadWait.Set();
              });

              this.moduleHost.ModuleHostProtocolHandler.SendNativeModuleMessage(moduleId, command, data);
              // Blocks with no timeout until the module replies.
              moduleReadWait.WaitOne();

              // Incoming-message handling is restored on the host once the reply is in.
              this.moduleHost.ModuleHostProtocolHandler.AddIncomingMessageHandler();
           }
           else
           {
              var result = this.flashLibDevice.SendNativeCommand(command, data, true);
              var status = result.nativeMsgType;
              response = new NResponse { Status = status, Data = result.data };
           }
           if (response.Error != 0)
           {
              // The error's low byte is shown as a module status name.
              throw new Exception("Error from module: " + (ModuleResponse.StatusEnum)((byte)response.Error));
           }

           return response;
        }
    }
}
