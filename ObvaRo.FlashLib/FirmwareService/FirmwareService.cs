/*
 * Gives callers one entry point for firmware work on a device or a module: reading flash and
 * module information, reading and writing images, configuration, data, web data and hex files,
 * erasing entries and resetting. Nearly every operation first runs VerifyConnection, an echo
 * handshake over the same RrClient, and only then hands off to InfoReader, ImageReader,
 * ImageWriter or HexWriter, or sends a message itself. The handshake runs again on every call, so
 * each operation costs at least one extra echo round trip. The service owns the client and
 * disposes it.
 */
namespace ObvaRo.FlashLib.FirmwareService
{
   using System;
   using System.IO;
   using Flash;
   using NativeMessageType = ObvaRo.RRSystem.FlashLib.NativeMessageType;
   using FlashLibResult = ObvaRo.RRSystem.FlashLib.FlashLibResult;
   using TI;

   public class FirmwareService : IDisposable
   {
      private readonly RrClient client;

      public FirmwareService(RrClient client)
      {
         this.client = client;
      }

      /// <summary>
      /// Disposing the client closes the connection only if the client opened it itself.
      /// </summary>
      public void Dispose()
      {
         this.client.Dispose();
      }

      public string TargetDescription
      {
         get
         {
            return this.client.TargetDescription;
         }
      }

      public FlashInfo GetFlashInfo()
      {
         this.VerifyConnection();
         return InfoReader.GetFlashInfo(this.client);
      }

      public TiCcFirmwareInfo GetTiCcFirmwareInfo()
      {
         this.VerifyConnection();
         return InfoReader.GetTiCcFirmwareInfo(this.client);
      }

      public void ReadImage(int imageNumber, Stream stream, Action<int> readProgress = null)
      {
         this.VerifyConnection();
         ImageReader.ReadImage(imageNumber, this.client, stream, readProgress);
      }

      public void WriteImage(int imageNumber, Stream stream, Action<int> writeProgress = null)
      {
         this.VerifyConnection();
         ImageWriter.WriteImage(imageNumber, this.client, stream, writeProgress);
      }
      /// <summary>
      /// Sends the image number as a four-byte value. A rejected erase is reported as false rather
      /// than thrown, but a module error, a missing module reply or a failed handshake still
      /// throws.
      /// </summary>
      public bool Erase(int imageNumber)
      {
         this.VerifyConnection();
         var result = this.client.Write(NativeMessageType.EraseEntry, BitConverter.GetBytes(imageNumber));
         return result.Status == (int)FlashLibResult.Message.Success;
      }

      public void ReadConfig(Stream stream, bool formatted = true)
      {
         this.VerifyConnection();
         ImageReader.ReadConfig(this.client, stream, formatted);
      }

      public void WriteConfig(Stream stream, bool formatted = true)
      {
         this.VerifyConnection();
         ImageWriter.WriteConfig(this.client, stream, formatted);
      }

      public void WriteData(byte[] data, uint offset)
      {
         this.VerifyConnection();
         ImageWriter.WriteData(this.client, data, offset);
      }

      public void WriteData(Stream stream, uint offset)
      {
         this.VerifyConnection();
         ImageWriter.WriteData(this.client, stream, offset);
      }

      public void WriteWebData(Stream stream, Action<int> writeProgress = null)
      {
         this.VerifyConnection();
         ImageWriter.WriteWebData(this.client, stream, writeProgress);
      }

      public void WriteHex(StreamReader stream, byte module = 255, Action<int> writeProgress = null)
      {
         this.VerifyConnection();
         HexWriter.WriteHex(this.client, stream, module, writeProgress);
      }

      /// <summary>
      /// When commands go to a module, no echo check is made before the reset.
      /// </summary>
      public bool SoftReset(bool factory = false)
      {
         if (!this.client.ModuleTarget.IsTarget)
         {
            this.VerifyConnection();
         }
         return this.client.SoftReset(factory);
      }

      /// <summary>
      /// Sends a random value and expects the target to return it plus one.
      /// Random.Next(int.MaxValue - 1) keeps the value at most int.MaxValue - 2, so adding one
      /// cannot overflow. Example: sending 41 is accepted only when the reply holds 42.
      /// </summary>
      private void VerifyConnection()
      {
         // Simple handshake to ensure that the device is of the right type;  Other than the inherent delay
         // it should not affect communication.
         var testValue = new Random().Next(int.MaxValue - 1);
         byte[] dataBytes = BitConverter.GetBytes(testValue);     // ?Cross platform/endianness problems.
         int attempts = 0;
         // Up to five attempts; if all fail, the operation is refused.
         while (attempts++ < 5)
         {
            var result = client.Write(NativeMessageType.EchoString, dataBytes);
            // For direct device replies, Status holds the reply's message type, so a genuine echo
            // comes back with the EchoString code. A wrong value or any other status falls through
            // to another attempt with the same value.
            switch (result.Status)
            {
               case (int)NativeMessageType.EchoString:
                  if (BitConverter.ToInt32(result.Data, 0) == testValue + 1)
                  {
                     System.Diagnostics.Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceVerbose, "Firmware echo verified.", FlashLibDefs.flashLibTraceCategory);
                     return;
                  }
                  break;
               case (int)FlashLibResult.Message.EchoNotSupported:
                  // If the microcontroller doesn't support echo, just assume it's the correct device.
                  System.Diagnostics.Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceWarning, "Firmware echo assumed (possibly old factory image).", FlashLibDefs.flashLibTraceCategory);
                  return;
            }
         }
         // Reached only after five attempts that gave neither a matching echo nor
         // EchoNotSupported.
         throw new Exception("The ObvaRo device did not answer the firmware echo; it may not be the right type of device.");
      }
   }
}
