namespace ObvaRo.FlashLib.Flash
{
   /// <summary>
   /// One boot image entry from the flash summary.
   /// </summary>
   public class FlashDetail
   {
      public uint Version { get; set; }
      public uint Size { get; set; }
      /// <summary>
      /// Only 1 counts as a factory image in ToString.
      /// </summary>
      public int Factory { get; set; }
      public uint Start { get; set; }
   }
}
