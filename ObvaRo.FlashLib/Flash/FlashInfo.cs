/*
 * Holds the flash summary read from a device, whether parsed from the binary layout or
 * deserialized from JSON, and renders it as indented text for display. FlashInfoData is optional,
 * and its section is printed only when it is present.
 */
namespace ObvaRo.FlashLib.Flash
{
   using System.Linq;
   using System.Text;

   public class FlashInfo
   {
      public uint FlashSize { get; set; }
      public int FlashId { get; set; }
      public int ImageCount { get; set; }
      public FlashDetail[] Details { get; set; }
      public string FirmwareVersion { get; set; }
      public FlashInfoData FlashInfoData { get; set; }

      public override string ToString()
      {
         var sb = new StringBuilder();
         // A firmware version string replaces the generic heading; a null or empty version falls
         // back to that heading.
         if (!string.IsNullOrEmpty(this.FirmwareVersion))
         {
            sb.Append(string.Format("Firmware Version: {0}.\n", this.FirmwareVersion));
         }
         else
         {
            sb.Append("Flash Info:\n");
         }
         sb.Append(string.Format("  Capacity: {0} bytes.\n", this.FlashSize));
         // An ID with no matching FlashIds member is shown under the fiManufacturerSpecific name,
         // while the raw number still follows in parentheses.
         string flashType = System.Enum.GetName(typeof(FlashLibDefs.FlashIds), this.FlashId) ?? System.Enum.GetName(typeof(FlashLibDefs.FlashIds), FlashLibDefs.FlashIds.fiManufacturerSpecific);
         sb.Append(string.Format("  Type: '{0}' ({1}).\n", flashType, this.FlashId));
         if (this.FlashInfoData != null)
         {
            sb.Append(string.Format("  PageSize: {0}.\n", this.FlashInfoData.PageSize));
            // The same value is printed twice, in decimal and as eight hex digits, e.g. 65536
            // (0x00010000).
            sb.Append(string.Format("  Boot Partition: {0} (0x{0:X8}) bytes.\n", this.FlashInfoData.BootPartitionSize));
            sb.Append(string.Format("  Data Partition: {0} bytes.\n", this.FlashInfoData.DataPartitionSize));
            sb.Append(string.Format("    SectorSize: {0}.\n", this.FlashInfoData.DataSectorSize));
            sb.Append(string.Format("    NumDataPages: {0}.\n", this.FlashInfoData.NumDataPages));
            sb.Append(string.Format("    NumDataSectors: {0}.\n", this.FlashInfoData.NumDataSectors));
            sb.Append(string.Format("  MaxImageAddress: 0x{0:X8}.\n", this.FlashInfoData.MaxImageAddress));
         }
         sb.Append("\n");
         sb.Append(string.Format("  Bootable Images: {0}.\n", this.ImageCount));
         // Each image is numbered from 0 by its position in Details; Factory shows as True only
         // when it equals 1.
         this.Details.Select((o, i) => new { i, o }).ToList().ForEach(a =>
         {
            sb.Append(string.Format("    {0}:\n", a.i));
            sb.Append(string.Format("     Size: {0}\n", a.o.Size));
            sb.Append(string.Format("     Version: {0}\n", a.o.Version));
            sb.Append(string.Format("     IsFactory: {0}\n", a.o.Factory == 1 ? "True" : "False"));
            sb.Append(string.Format("     Start: 0x{0:X8}\n", a.o.Start));
         });
         return sb.ToString();
      }
   }
}
