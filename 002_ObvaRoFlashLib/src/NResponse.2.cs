namespace ObvaRo.FlashLib
{
    /// <summary>
    /// A nonzero Error comes only from a module failure and makes Write throw.
    /// </summary>
    public class NResponse
    {
        public int Status { get; set; }
        public byte[] Data { get; set; }
        public int Error { get; set; }
    }
}
