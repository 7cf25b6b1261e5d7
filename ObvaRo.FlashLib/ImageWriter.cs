/*
 * Sends data, firmware images and configuration to a device through RrClient.Write, and turns any
 * non-success status into an exception. Each stream-based method first loads the whole stream into
 * memory with ReadAll, sized from stream.Length. It then sends the bytes in 1024-byte chunks in
 * the message sequence its target expects: offset-prefixed chunks for data, an empty opening and
 * closing message around web data, a header before image chunks, and a create message before raw
 * config chunks. Progress callbacks receive the running byte total; for example, 2500 bytes report
 * 1024, 2048 and 2500.
 */
namespace ObvaRo.FlashLib
{
   using RRSystem.FlashLib;
   using System;
   using System.IO;
   using System.Linq;
   using System.Diagnostics;

   public static class ImageWriter
   {
      /// <summary>
      /// Sends the data as one message behind its four-byte offset in host byte order, without
      /// splitting it into chunks.
      /// </summary>
      public static void WriteData(RrClient client, byte[] data, uint offset)
      {
         var result = client.Write(NativeMessageType.WriteData, BitConverter.GetBytes(offset).Concat(data).ToArray());
         if (result.Status != (int)FlashLibResult.Message.Success)
         {
            throw new Exception(string.Format("Writing failed. (Status={0})", result.Status));
         }
      }

      /// <summary>
      /// Web data goes in three phases, all with the same message type: an empty opening message,
      /// the chunks, and an empty closing message.
      /// </summary>
      public static void WriteWebData(RrClient client, Stream stream, Action<int> writeProgress)
      {
         var data = new byte[stream.Length];
         ReadAll(stream, data);
         Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, "Data size: 0x" + data.Length.ToString("X"), FlashLibDefs.flashLibTraceCategory);

         var result = client.Write(NativeMessageType.WriteWebData);

         int index = 0;
         int bytesRemaining = data.Length;
         int bytesTransferred = 0;
         // If the opening message fails, no chunks are sent and neither is the closing message;
         // any failed step is raised once the loop ends.
         while (result.Status == (int)FlashLibResult.Message.Success)
         {
            // index advances inside the Skip expression, so each pass takes the next 1024 bytes.
            // With no data, one empty chunk is still sent before the loop stops.
            var chunk = data.Skip(index++ * 1024).Take(1024).ToArray();
            bytesRemaining -= chunk.Length;

            result = client.Write(NativeMessageType.WriteWebData, chunk);
            if (writeProgress != null)
            {
               writeProgress(bytesTransferred += chunk.Length);
            }
            if (bytesRemaining <= 0)
            {
               break;
            }
         }
         // Need a final transfer with a data length of zero bytes.
         if (result.Status == (int)FlashLibResult.Message.Success)
         {
            result = client.Write(NativeMessageType.WriteWebData);
         }
         if (result.Status != (int)FlashLibResult.Message.Success)
         {
            throw new Exception(string.Format("Writing failed. (Status={0})", result.Status));
         }
      }

      /// <summary>
      /// Each chunk carries its own four-byte offset, which grows by 1024 per chunk. Example: 2500
      /// bytes at 0x1000 go as 1024 bytes at 0x1000, 1024 at 0x1400 and 452 at 0x1800. An empty
      /// stream still sends one message holding only the offset.
      /// </summary>
      public static void WriteData(RrClient client, Stream stream, uint offset)
      {
         var data = new byte[stream.Length];
         ReadAll(stream, data);
         Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, "Data size: 0x" + data.Length.ToString("X"), FlashLibDefs.flashLibTraceCategory);

         int index = 0;
         int bytesRemaining = data.Length;
         while (true)
         {
            byte[] chunk = data.Skip(index * 1024).Take(1024).ToArray();
            bytesRemaining -= chunk.Length;
            chunk = BitConverter.GetBytes(offset).Concat(chunk).ToArray();
            var result = client.Write(NativeMessageType.WriteData, chunk);

            // On failure, any later chunks are not sent.
            if (result.Status != (int)FlashLibResult.Message.Success)
            {
               throw new Exception(string.Format("Writing failed. (Status={0})", result.Status));
            }
            if (bytesRemaining <= 0)
            {
               break;
            }
            index++;
            offset += 1024;
         }
      }

      /// <summary>
      /// The header carries the image number and the total length as two four-byte values, and it
      /// is accepted before any chunk is sent.
      /// </summary>
      public static void WriteImage(int imageNumber, RrClient client, Stream stream, Action<int> writeProgress)
      {
         var image = new byte[stream.Length];
         ReadAll(stream, image);
         Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, "Firmware size: 0x" + image.Length.ToString("X"), FlashLibDefs.flashLibTraceCategory);

         var data = BitConverter.GetBytes(imageNumber);
         data = data.Concat(BitConverter.GetBytes(image.Length)).ToArray();
         var result = client.Write(NativeMessageType.WriteEntryHeader, data);

         // Insufficient space gets its own message before the general status check.
         if (result.Status == (int)FlashLibResult.Message.InsufficientSpace)
         {
            throw new Exception(string.Format("Write failed - insufficient space for image. (Status={0})", result.Status));
         }
         if (result.Status != (int)FlashLibResult.Message.Success)
         {
            throw new Exception(string.Format("Write failed. (Status={0})", result.Status));
         }

         int index = 0;
         int bytesRemaining = image.Length;
         int bytesTransferred = 0;
         // The do-while means even an empty image sends one empty chunk after the header.
         do
         {
            byte[] chunk = image.Skip(index * 1024).Take(1024).ToArray();
            result = client.Write(NativeMessageType.WriteImage, chunk);
            if (result.Status != (int)FlashLibResult.Message.Success)
            {
               throw new Exception(string.Format("Writing failed: (Status={0})", result.Status));
            }

            if (writeProgress != null)
            {
               writeProgress(bytesTransferred += chunk.Length);
            }

            bytesRemaining -= chunk.Length;
            index++;
         } while (bytesRemaining > 0);
      }

      public static void WriteConfig(RrClient client, Stream stream, bool formatted = true)
      {
         if (formatted)
         {
            WriteConfigFormatted(client, stream);
         }
         else
         {
            WriteConfigRaw(client, stream);
         }
      }

      /// <summary>
      /// Requires at least 0x2000 bytes, and a shorter source is rejected before anything is sent.
      /// The create message carries the source length, then 1024-byte chunks follow; for example,
      /// 0x2000 bytes go in eight chunks.
      /// </summary>
      private static void WriteConfigRaw(RrClient client, Stream stream)
      {
         var data = new byte[stream.Length];
         ReadAll(stream, data);

         if (data.Length < 0x2000)
         {
            throw new Exception(string.Format("Insufficient data read from source ({0} bytes).", data.Length));
         }
         if (data.Length > 0x2000)
         {
            Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceWarning, "Warning - Extra data at end of source ignored.", FlashLibDefs.flashLibTraceCategory);
         }
         var length = BitConverter.GetBytes(data.Length);
         var result = client.Write(NativeMessageType.WriteConfigurationCreate, length);
         if (result.Status != (int)FlashLibResult.Message.Success)
         {
            throw new Exception(string.Format("Write failed. (Status={0})", result.Status));
         }

         var index = 0;
         var bytesRemaining = data.Length;
         do
         {
            var chunk = data.Skip(index * 1024).Take(1024).ToArray();
            Trace.WriteIf(FlashLibDefs.flashLibSwitch.TraceVerbose, ".");
            result = client.Write(NativeMessageType.WriteConfigurationWrite, chunk);
            if (result.Status != (int)FlashLibResult.Message.Success)
            {
               throw new Exception(string.Format("Writing failed. (Status={0})", result.Status));
            }
            bytesRemaining -= 1024;
            index++;
         } while (bytesRemaining > 0);
      }

      /// <summary>
      /// Only accepted when the device reports an MK-III location type; the cast to IObvaRo throws
      /// for other device kinds.
      /// </summary>
      private static void WriteConfigFormatted(RrClient client, Stream stream)
      {
         if (!LocationInfo.IsMKIII(((IObvaRo)client.ObvaRo).LocationInformation.RRType))
         {
            throw new Exception("Config information can only be written to MK-III irNetBoxes.");
         }

         byte[] data = new byte[stream.Length];
         ReadAll(stream, data);
         Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, string.Format("Data size: {0}.", data.Length), FlashLibDefs.flashLibTraceCategory);

         // The whole configuration travels in one message, so anything over 1384 bytes is refused
         // before sending.
         if (data.Length > 1384)
         {
            throw new Exception("Unable to handle config information longer than 1384 bytes at the moment.");
         }

         var result = client.Write(NativeMessageType.WriteSystemConfiguration, data);

         // Success here is checked against the SystemConfig result code, not the Message code the
         // other writes use.
         if (result.Status == (int)FlashLibResult.SystemConfig.Success)
         {
            Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, "Writing successful.", FlashLibDefs.flashLibTraceCategory);
         }
         else
         {
            throw new Exception(string.Format("Write failed. (Status={0})", result.Status));
         }
      }

      /// <summary>
      /// Fills the buffer from the stream, however many reads that takes.
      /// </summary>
      private static void ReadAll(Stream stream, byte[] buffer)
      {
         // Throws EndOfStreamException if the stream ends early, for example when it is not at its
         // start, because the buffer is sized from stream.Length.
         int read = 0;
         while (read < buffer.Length)
         {
            int count = stream.Read(buffer, read, buffer.Length - read);
            if (count == 0)
            {
               throw new EndOfStreamException();
            }
            read += count;
         }
      }
   }
}
