using ObvaRo.FlashLib.TI;
using Xunit;

namespace ObvaRo.Tests
{
    public class TiFirmwareTests
    {
        [Fact]
        public void TwoByteReplyDecodesVersionAndType()
        {
            // These are the same bytes as ti=6D02 on box3 among the simulated devices.
            var info = new TiCcFirmwareInfo(new byte[] { 0x6D, 0x02 });
            Assert.Equal("3.3.1", info.FirmwareVersion);
            Assert.Equal(TiCcFirmwareInfo.FirmwareTypes.FiveChannel, info.FirmwareType);
        }
    }
}
