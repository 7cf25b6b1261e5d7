/*
 * Partition and page layout that may follow the image list in the binary flash summary, read there
 * as seven values in declaration order.
 */
namespace ObvaRo.FlashLib.Flash
{
   public class FlashInfoData
   {
      public int NumDataPages { get; set; }
      public int NumDataSectors { get; set; }
      public int PageSize { get; set; }
      public int DataPartitionSize { get; set; }
      public int DataSectorSize { get; set; }
      public int BootPartitionSize { get; set; }
      public int MaxImageAddress { get; set; }
   }
}
