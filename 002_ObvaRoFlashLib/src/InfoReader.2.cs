using System;
using System.Diagnostics;
using System.Text;
using Newtonsoft.Json;
using ObvaRo.FlashLib.Flash;
using ObvaRo.FlashLib.TI;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.RRSystem.FlashLib;

using Message = ObvaRo.RRSystem.FlashLib.FlashLibResult.Message;

namespace ObvaRo.FlashLib
{
    /// <summary>
    /// Provides support for retrieving information from a ObvaRo device.
    /// </summary>
    public static class InfoReader
    {
        /// <summary>
        /// Retrieves Texas Instruments CC firmware information from the device.
        /// </summary>
        public static TiCcFirmwareInfo GetTiCcFirmwareInfo(RrClient client)
        {
            // Sent twice; only the second reply is used.
            var msgType = NativeMessageType.ReadModuleDetails;
            client.Write(msgType);

            var result = client.Write(msgType);
            // The reply must be exactly two bytes or the constructor throws.
            return new TiCcFirmwareInfo(result.Data);
        }

       /// <summary>
       /// Returns the flash partition information from a device's flash chip.
       /// </summary>
        public static FlashInfo GetFlashInfo(RrClient client)
        {
            // Tries the JSON summary first; older firmware answers UnknownCommand and the binary
            // summary is used instead.
            var msgType = NativeMessageType.ReadJsonFlashSummary;
            var sb = new StringBuilder();

            NResponse results;
            while (true)
            {
                results = client.Write(msgType);
                // The fallback happens only once, because after it msgType no longer matches.
                if (msgType == NativeMessageType.ReadJsonFlashSummary && results.Status == (int)Message.UnknownCommand)
                {
                    msgType = NativeMessageType.ReadFlashSummary;
                    continue;
                }
                byte[] data = results.Data;
                if (results.Status != (int)Message.Success)
                {
                    Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceError, string.Format("Failure whilst reading: {0}", results.Status), "FLASHLIB-COMMAND");
                    // Read failures return null rather than throwing.
                    return null;
                }

                // An empty response ends the JSON text.
                if (data.Length == 0)
                {
                    break;
                }
                // A first byte of zero cannot start JSON, so the reply is decoded as the binary
                // layout.
                if (data[0] == 0)
                {
                    return GetFlashInfo(results);
                }
                sb.Append(Encoding.UTF8.GetString(data));
            }

            return JsonConvert.DeserializeObject<FlashInfo>(sb.ToString());
        }

        /// <summary>
        /// Binary layout: a 12-byte header, 16 bytes per image, then an optional version string and
        /// an optional seven-int geometry block.
        /// </summary>
        public static FlashInfo GetFlashInfo(NResponse result)
        {
            int index = 0;
            byte[] data = result.Data;

            var flashInfo = new FlashInfo();
            flashInfo.FlashSize = BitConverter.ToUInt32(data, index);
            index += sizeof(UInt32);
            flashInfo.FlashId = BitConverter.ToInt32(data, index);
            index += sizeof(Int32);
            flashInfo.ImageCount = BitConverter.ToInt32(data, index);
            index += sizeof(Int32);

            // The image count is trusted as it is; a short buffer makes BitConverter throw.
            flashInfo.Details = new FlashDetail[flashInfo.ImageCount];
            for (int i = 0; i < flashInfo.ImageCount; i++)
            {
                var flashDetail = new FlashDetail();
                flashDetail.Version = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);
                flashDetail.Size = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);
                flashDetail.Factory = BitConverter.ToInt32(data, index);
                index += sizeof(Int32);
                flashDetail.Start = BitConverter.ToUInt32(data, index);
                index += sizeof(UInt32);

                flashInfo.Details[i] = flashDetail;
            }
            // The version string has a u16 length prefix; a length of zero leaves FirmwareVersion
            // null.
            if (data.Length > index)
            {
                var firmwareVersionLength = BitConverter.ToUInt16(data, index);
                index += sizeof(UInt16);

                if (firmwareVersionLength > 0)
                {
                    flashInfo.FirmwareVersion = Encoding.UTF8.GetString(data, index, firmwareVersionLength);
                    index += firmwareVersionLength;
                }
            }
            // The geometry block is read only if bytes remain, 28 bytes in all.
            if (data.Length > index)
            {
                var flashInfoData = new FlashInfoData();
                flashInfoData.NumDataPages = BitConverter.ToInt32(data, index);
                index += sizeof(Int32);
                flashInfoData.NumDataSectors = BitConverter.ToInt32(data, index);
                index += sizeof(Int32);
                flashInfoData.PageSize = BitConverter.ToInt32(data, index);
                index += sizeof(Int32);
                flashInfoData.DataPartitionSize = BitConverter.ToInt32(data, index);
                index += sizeof(Int32);
                flashInfoData.DataSectorSize = BitConverter.ToInt32(data, index);
                index += sizeof(Int32);
                flashInfoData.BootPartitionSize = BitConverter.ToInt32(data, index);
                index += sizeof(Int32);
                flashInfoData.MaxImageAddress = BitConverter.ToInt32(data, index);
                index += sizeof(Int32);

                flashInfo.FlashInfoData = flashInfoData;
            }

            return flashInfo;
        }
    }
}
