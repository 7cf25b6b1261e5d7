/*
 * One reply: status code, payload, and a nonzero Error for a failed module reply.
 */
namespace ObvaRo.FlashLib
{
   public class NResponse
   {
      public int Status { get; set; }
      public byte[] Data { get; set; }
      public int Error { get; set; }
   }
}
