/*
 * Reads device information through RrClient. Flash details are first requested as JSON text
 * gathered over several replies, with a fallback to the binary summary, which the NResponse
 * overload parses field by field in host byte order. Module details come back as a two-byte reply
 * that is handed to TiCcFirmwareInfo.
 */
namespace ObvaRo.FlashLib
{
   using System;
   using System.Diagnostics;
   using System.Text;
   using Flash;
   using Newtonsoft.Json;
   using TI;

   using Message = ObvaRo.RRSystem.FlashLib.FlashLibResult.Message;
   using NativeMessageType = ObvaRo.RRSystem.FlashLib.NativeMessageType;

   public static class InfoReader
   {
      /// <summary>
      /// Sends the request twice and parses only the second reply's data.
      /// </summary>
      public static TiCcFirmwareInfo GetTiCcFirmwareInfo(RrClient client)
      {
         var msgType = NativeMessageType.ReadModuleDetails;
         client.Write(msgType);
         var result = client.Write(msgType);
         return new TiCcFirmwareInfo(result.Data);
      }

      public static FlashInfo GetFlashInfo(RrClient client)
      {
         var msgType = NativeMessageType.ReadJsonFlashSummary;
         var sb = new StringBuilder();

         NResponse results;
         // Each request returns the next piece of JSON text; an empty reply ends the sequence and
         // the joined text is deserialized. A device that answers the JSON request with
         // UnknownCommand is asked again with ReadFlashSummary. A reply whose first byte is zero
         // is parsed as the binary layout. Any other failing status is traced and yields null.
         while (true)
         {
            results = client.Write(msgType);
            if (msgType == NativeMessageType.ReadJsonFlashSummary && results.Status == (int)Message.UnknownCommand)
            {
               msgType = NativeMessageType.ReadFlashSummary;
               continue;
            }
            byte[] data = results.Data;
            if (results.Status != (int)Message.Success)
            {
               Trace.WriteLineIf(FlashLibDefs.flashLibSwitch.TraceError, string.Format("Failure whilst reading: {0}", results.Status), FlashLibDefs.flashLibTraceCategory);
               return null;
            }

            if (data.Length == 0)
            {
               break;
            }
            if (data[0] == 0)
            {
               return GetFlashInfo(results);
            }
            sb.Append(Encoding.UTF8.GetString(data));
         }

         return JsonConvert.DeserializeObject<FlashInfo>(sb.ToString());
      }

      /// <summary>
      /// Binary layout: FlashSize, FlashId and ImageCount as four-byte values, then 16 bytes per
      /// image (Version, Size, Factory, Start); with two images the index stands at 44 after the
      /// loop. The version string (a two-byte length, then UTF-8 bytes) and the seven FlashInfoData
      /// values are each read only while bytes remain, so shorter replies leave them null.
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
         if (data.Length > index)
         {
            var firmwareVersionLength = BitConverter.ToUInt16(data, index);
            index += sizeof(UInt16);

            // A zero length leaves FirmwareVersion null.
            if (firmwareVersionLength > 0)
            {
               flashInfo.FirmwareVersion = Encoding.UTF8.GetString(data, index, firmwareVersionLength);
               index += firmwareVersionLength;
            }
         }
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
