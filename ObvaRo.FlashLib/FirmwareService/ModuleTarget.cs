/*
 * Chooses whether commands go to a module, and which ModuleId.
 */
namespace ObvaRo.FlashLib.FirmwareService
{
   public class ModuleTarget
   {
      public int? ModuleId { get; set; }
      public bool IsTarget { get; set; }
   }
}
