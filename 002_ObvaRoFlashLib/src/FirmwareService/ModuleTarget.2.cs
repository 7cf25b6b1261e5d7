namespace ObvaRo.FlashLib.FirmwareService
{
    /// <summary>
    /// IsTarget picks module routing; a null ModuleId then means module 0.
    /// </summary>
    public class ModuleTarget
    {
        public int? ModuleId { get; set; }
        public bool IsTarget { get; set; }
    }
}
