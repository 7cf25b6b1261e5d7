/*
 * Decodes the two-byte module details reply into a version and a firmware type, and formats them
 * for display.
 */
namespace ObvaRo.FlashLib.TI
{
   using System;
   using System.Text;

   public class TiCcFirmwareInfo
   {
      public enum FirmwareTypes : byte
      {
         Unknown = 0x00,
         Standard = 0x01,
         FiveChannel = 0x02,
      }

      public TiCcFirmwareInfo(byte[] infoBytes)
      {
         if (infoBytes.Length != 2)
         {
            throw new Exception("Expecting two bytes of firmware information.");
         }

         var version = infoBytes[0];
         // Bits 7-5 are the major version, bits 4-2 the minor and bits 1-0 the revision; 0x45
         // gives 2.1.1.
         this.MajorVersion = (version >> 5) & 0x07;
         this.MinorVersion = (version >> 2) & 0x07;
         this.Revision = version & 0x03;
         this.FirmwareTypeByte = infoBytes[1];

         // Values outside the enum become Unknown, but the raw byte is kept and shown by ToString.
         if (Enum.IsDefined(typeof(FirmwareTypes), this.FirmwareTypeByte))
         {
            this.FirmwareType = (FirmwareTypes)this.FirmwareTypeByte;
         }
         else
         {
            this.FirmwareType = FirmwareTypes.Unknown;
         }
         FirmwareVersion = string.Format("{0}.{1}.{2}", this.MajorVersion, this.MinorVersion, this.Revision);
      }

      public int MajorVersion { get; set; }
      public int MinorVersion { get; set; }
      public int Revision { get; set; }
      public FirmwareTypes FirmwareType { get; set; }
      public byte FirmwareTypeByte { get; set; }
      public string FirmwareVersion { get; set; }

      public override string ToString()
      {
         // Prints the version as major.minor rev revision, e.g. 2.1 rev 1, unlike the 2.1.1 form
         // of FirmwareVersion.
         var sb = new StringBuilder(string.Format("TI firmware version: {0}.{1} rev {2}\n", this.MajorVersion, this.MinorVersion, this.Revision));
         string padding = "               ";
         sb.Append(this.FirmwareType == FirmwareTypes.Unknown ?
             string.Format("{0}Type: {1}. Byte value = {2}", padding, this.FirmwareType, this.FirmwareTypeByte) :
             string.Format("{0}Type: {1}", padding, this.FirmwareType));
         return sb.ToString();
      }
   }
}
