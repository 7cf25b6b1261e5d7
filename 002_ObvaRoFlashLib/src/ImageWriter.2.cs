using ObvaRo.RRSystem.FlashLib;
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;

namespace ObvaRo.FlashLib
{
    /// <summary>
    /// Provides support for writing data to a ObvaRo product.
    /// </summary>
    public static class ImageWriter
    {
        /// <summary>
        /// Writes a single chunk of data to the ObvaRo device.
        /// </summary>
        /// <param name="client">Client to use.</param>
        /// <param name="data">Data to write, the length of which can be any size (up to the chunk size).</param>
        /// <param name="offset">Offset from start of data partition of location to which to write.</param>
        /// <remarks>
        /// Use this method for small amounts of data - for bulk data use WriteData(RrClient,Stream,uint)
        /// as it's more efficient.
        /// </remarks>
        public static void WriteData(RrClient client, byte[] data, uint offset)
        {
            // The four-byte offset comes before the data, in host byte order.
            var result = client.Write(NativeMessageType.WriteData, BitConverter.GetBytes(offset).Concat(data).ToArray());
            // A failure is only written to the console; the caller cannot see it.
            if (result.Status != (int)FlashLibResult.Message.Success)
            {
                Console.WriteLine("\nWriting failed: {0}", result.Status);
                return;
            }
        }

        /// <summary>
        /// Writes the IR data from a product's web interface to the device.
        /// </summary>
        /// <param name="client">Client to use.</param>
        /// <param name="stream">Stream from which data is read.</param>
        /// <param name="writeProgress">Progress handling action.</param>
        public static void WriteWebData(RrClient client, Stream stream, Action<int> writeProgress)
        {
            // Reads the whole stream at once and assumes a single Read fills the buffer.
            var data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);
            Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, "Data size: 0x" + data.Length.ToString("X"), "FLASHLIB-COMMAND");

            // Opening message with no payload; the chunks are sent only if it succeeds.
            var result = client.Write(NativeMessageType.WriteWebData);

            int index = 0;
            int bytesRemaining = data.Length;
            int bytesTransferred = 0;
            while (result.Status == (int)FlashLibResult.Message.Success)
            {
                // Chunk n covers bytes n*1024 onward; 2500 bytes are sent as 1024, 1024 and 452.
                var chunk = data.Skip(index++ * 1024).Take(1024).ToArray();
                bytesRemaining -= chunk.Length;

                result = client.Write(NativeMessageType.WriteWebData, chunk);
                if (writeProgress != null)
                {
                    // Progress runs before the status of this write is checked.
                    writeProgress(bytesTransferred += chunk.Length);
                }
                // Empty input still sends one zero-length chunk, and then the closing message.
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
        }

        /// <summary>
        /// Writes a stream of data to the ObvaRo device.
        /// </summary>
        /// <param name="client">Client to use.</param>
        /// <param name="stream">Stream from which data is read</param>
        /// <param name="offset">Offset from start of data partition of location to which to write.</param>
        public static void WriteData(RrClient client, Stream stream, uint offset)
        {
            // Bulk form: every chunk is sent with its own offset, so the device needs no session
            // state.
            var data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);
            Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, "Data size: 0x" + data.Length.ToString("X"), "FLASHLIB-COMMAND");

            int index = 0;
            int bytesRemaining = data.Length;
            // Always sends at least one message, even for empty input.
            while (true)
            {
                byte[] chunk = data.Skip(index * 1024).Take(1024).ToArray();
                bytesRemaining -= chunk.Length;
                // The offset prefix makes each message up to 1028 bytes long.
                chunk = BitConverter.GetBytes(offset).Concat(chunk).ToArray();
                var result = client.Write(NativeMessageType.WriteData, chunk);

                if (result.Status != (int)FlashLibResult.Message.Success)
                {
                    Console.WriteLine("\nWriting failed: {0}", result.Status);
                    // Stops quietly after the first failed chunk.
                    return;
                }
                if (bytesRemaining <= 0)
                {
                    break;
                }
                index++;
                // Steps by 1024 for each chunk; a uint offset wraps without any error.
                offset += 1024;
            }
        }

        /// <summary>
        /// Writes an IR program to a ObvaRo device.
        /// </summary>
        /// <param name="imageNumber">Image number to write to.</param>
        /// <param name="client">Client to use.</param>
        /// <param name="stream">Stream from which to read data.</param>
        /// <param name="writeProgress">Progress handling action.</param>
        public static void WriteImage(int imageNumber, RrClient client, Stream stream, Action<int> writeProgress)
        {
            var image = new byte[stream.Length];
            stream.Read(image, 0, image.Length);
            Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, "Firmware size: 0x" + image.Length.ToString("X"), "FLASHLIB-COMMAND");

            // The header is the image number followed by the byte length, four bytes each.
            var data = BitConverter.GetBytes(imageNumber);
            data = data.Concat(BitConverter.GetBytes(image.Length)).ToArray();
            var result = client.Write(NativeMessageType.WriteEntryHeader, data);

            // Tested before the general failure so that a lack of space gets its own message.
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
            // A do-while, so an empty image still sends one empty chunk.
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
                    // Progress counts bytes sent so far; a 3000-byte image reports 1024, 2048 and
                    // 3000.
                    writeProgress(bytesTransferred += chunk.Length);
                }

                bytesRemaining -= chunk.Length;
                index++;
            } while (bytesRemaining > 0);
        }

        /// <summary>
        /// Formatted sends one system-config message; raw streams a block of at least 0x2000 bytes.
        /// </summary>
        public static void WriteConfig(RrClient client, Stream stream, bool formatted = true)
        {
            if(formatted)
                WriteConfigFormatted(client, stream);
            else
                WriteConfigRaw(client, stream);
        }

        private static void WriteConfigRaw(RrClient client, Stream stream)
        {
            var data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);

            // Raw config must hold at least 0x2000 (8192) bytes.
            if (data.Length < 0x2000)
            {
                throw new Exception(string.Format("Insufficient data read from source ({0} bytes).", data.Length));
            }
            // Longer input only raises a warning; its full length is still announced and written.
            if (data.Length > 0x2000)
            {
                Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceWarning, "Warning - Extra data at end of source ignored.", "FLASHLIB-COMMAND");
            }
            // The create message carries the total length as four bytes.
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
                // Counts down by a fixed 1024, so 8192 bytes take exactly eight passes.
                bytesRemaining -= 1024;
                index++;
            } while (bytesRemaining > 0);
        }

        private static void WriteConfigFormatted(RrClient client, Stream stream)
        {
            // The cast to IObvaRo throws for devices that do not implement it.
            if (!LocationInfo.IsMKIII(((IObvaRo)client.ObvaRo).LocationInformation.RRType))
            {
                throw new Exception("Config information can only be written to MK-III irNetBoxes.");
            }
                        
            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);
            Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, string.Format("Data size: {0}.", data.Length), "FLASHLIB-COMMAND");

            // The config goes in one message, which limits it to 1384 bytes.
            if (data.Length > 1384)
            {
                throw new Exception("Unable to handle config information longer than 1384 bytes at the moment.");
            }

            var result = client.Write(NativeMessageType.WriteSystemConfiguration, data);

            // Compared against SystemConfig.Success, not Message.Success.
            if (result.Status == (int)FlashLibResult.SystemConfig.Success)
            {
                Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceInfo, "Writing successful.", "FLASHLIB-COMMAND");
            }
            else
            {
                throw new Exception(string.Format("Write failed. (Status={0})", result.Status));
            }
        }
    }
}
