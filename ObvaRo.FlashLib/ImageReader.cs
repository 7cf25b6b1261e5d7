/*
 * Reads flash contents back from a device through an RrClient into a caller's stream. Each read
 * repeats calls of one message type with no parameter, each returning one chunk, until an empty
 * chunk ends it. Images first send NM_READ_AREA with the image number to open the read.
 * Configuration is read either raw from the data partition or as UTF-8 text from the config area.
 */
using ObvaRo.RRSystem.FlashLib;
using System;
using System.IO;
using System.Text;

namespace ObvaRo.FlashLib
{
    public static class ImageReader
    {

        /// <summary>
        /// Reads the flash image denoted by imageNumber from the flash area of the remote device.
        /// Dispite the device being in USBHS mode, the maximum chunk that can be retrieved in a single
        /// command is 512 bytes. This command by default reads the entire image.
        /// </summary>
        /// <param name="imageNumber">The image number to read</param>
        public static void ReadImage(int imageNumber, RrClient client, Stream stream, Action<int> readProgress)
        {
            int imageLength = 0;
            // BitConverter uses machine byte order; on a little-endian machine image 1 is sent as
            // 01 00 00 00.
            byte[] param = BitConverter.GetBytes(imageNumber);

            // The opening call only selects the image; its status decides whether reading
            // proceeds, and its data is not written.
            NResponse nr = client.Write(NativeMessageType.NM_READ_AREA, param); // param is the image number

            switch (nr.Status)
            {
                case NativeConstants.ERR_INAV:
                    throw new Exception(string.Format("Invalid image number given - '{0}', (Status={1}).", imageNumber, nr.Status));

                case NativeConstants.ERR_NOIR:
                    throw new Exception(string.Format("No image with the number '{0}'. (Status={1}).", imageNumber, nr.Status));

                case NativeConstants.ERR_NONE:
                    break;

                default:
                    throw new Exception(string.Format("Can't read firmware image '{0}'. (Status={1}).", imageNumber, nr.Status));
            }
            
            while (true)
            {
                nr = client.Write(NativeMessageType.NM_READ_AREA, null);

                byte[] data = nr.Data;
                if (nr.Status != NativeConstants.ERR_NONE)
                {
                    throw new Exception(string.Format("Failure whilst reading. (Status={0})", nr.Status));
                }

                // Progress is the running byte count, not a percentage, and it is also reported
                // for the final empty chunk.
                imageLength += data.Length;

                if (readProgress != null)
                {
                    readProgress(imageLength);
                }

                // An empty chunk ends the read before anything is written for it.
                if (data.Length == 0)
                {              
                    break;
                }
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Reads the second flash area - Useful for TiVa and BTXDUAL and probably others too.
        /// </summary>
        private static void ReadConfigRaw(RrClient client, Stream stream)
        {
            // The first call opens the partition read; its data is not written, and only later
            // calls supply chunks.
            NResponse nr = client.Write(NativeMessageType.NM_READ_DATAPART, null);
            var dataLength = 0;

            if (nr.Status != NativeConstants.ERR_NONE)
            {
                throw new Exception(string.Format("Can't read data partition. (Status={0}).", nr.Status));
            }
            while (true)
            {
                nr = client.Write(NativeMessageType.NM_READ_DATAPART, null);

                byte[] data = nr.Data;

                if (nr.Status != NativeConstants.ERR_NONE)
                {
                    throw new Exception(string.Format("Failure whilst reading. (Status={0})", nr.Status));
                }
                
                dataLength += data.Length;

                if (data.Length == 0)
                {
                    break;
                }
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Unlike the raw read, there is no separate opening call; every chunk is decoded as UTF-8
        /// and appended until an empty chunk arrives.
        /// </summary>
        private static void ReadConfigFormatted(RrClient client, Stream stream)
        {
            StringBuilder configData = new StringBuilder();
            while (true)
            {
                NResponse nr = client.Write(NativeMessageType.NM_READ_CONFIGAREA, null);

                byte[] data = nr.Data;
                if (nr.Status != NativeConstants.ERR_NONE)
                {
                    throw new Exception(string.Format("Failure whilst reading. (Status={0})", nr.Status));
                }

                if (data.Length == 0)
                {
                    break;
                }

                configData.Append(Encoding.UTF8.GetString(data));
            }

            // The writer is flushed but not disposed, so the caller's stream stays open; text is
            // written with StreamWriter's default UTF-8 encoding.
            StreamWriter writer = new StreamWriter(stream);
            
            writer.Write(configData.ToString());
            writer.Flush();
        }
        
        /// <summary>
        /// Formatted text is the default; passing false copies the data partition bytes unchanged.
        /// </summary>
        public static void ReadConfig(RrClient client, Stream stream, bool formatted = true)
        {
            if (formatted)
            {
                ReadConfigFormatted(client, stream);
            }
            else
            {
                ReadConfigRaw(client, stream);
            }
        }
    }
}
