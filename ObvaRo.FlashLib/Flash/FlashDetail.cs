/*
 * One bootable image's version, size, factory flag and start address.
 */
namespace ObvaRo.FlashLib.Flash
{
   public class FlashDetail
   {
      public uint Version { get; set; }
      public uint Size { get; set; }
      public int Factory { get; set; }
      public uint Start { get; set; }
   }
}
