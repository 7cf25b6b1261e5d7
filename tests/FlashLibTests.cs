using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ObvaRo.FlashLib;
using ObvaRo.FlashLib.FirmwareService;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.RRSystem.FlashLib;
using Xunit;

namespace ObvaRo.Tests
{
    public class FlashLibTests : SimulatedDevicesTest
    {
        private readonly DeviceService devices = new DeviceService();

        private FirmwareService Service(string name, int? module = null)
        {
            // ModuleId is sent only as a target when a module number is given; null means the
            // device itself.
            return FirmwareServiceFactory.CreateFirmwareService(devices.FindDeviceByName(name), new ModuleTarget { IsTarget = module != null, ModuleId = module });
        }

        private static SimulatedFlash Flash(string name)
        {
            // Reached through a fresh DeviceService, so these tests rely on the simulated flash
            // state being shared between instances.
            return ((ObvaRo4StreamIO)new DeviceService().FindDeviceByName(name).GetObvaRo()).Flash;
        }

        /// <summary>
        /// A device that fails every command; it answers the echo handshake offset by echoOffset,
        /// where the right device adds one.
        /// </summary>
        private class FailingDevice : IFlashLibDevice
        {
            /// <summary>
            /// 1 gives the expected echo, so the handshake passes and the failure comes from the
            /// command itself. Any other value fails the handshake.
            /// </summary>
            public int EchoOffset = 1;

            public NativeMessage SendNativeCommand(NativeMessageType command, byte[] data, bool waitForResponse)
            {
                if (command == NativeMessageType.EchoString)
                    return new NativeMessage { nativeMsgType = (int)command, data = BitConverter.GetBytes(BitConverter.ToInt32(data, 0) + EchoOffset) };
                // Every other command answers Failure with no data.
                return new NativeMessage { nativeMsgType = (int)FlashLibResult.Message.Failure, data = new byte[0] };
            }
        }

        /// <summary>
        /// Gives at most 100 bytes a read, as a network stream may.
        /// </summary>
        private class TrickleStream : MemoryStream
        {
            public TrickleStream(byte[] data) : base(data) { }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // A writer must keep reading until the stream ends; one Read never fills more than
                // 100 bytes. 3000 bytes take 30 reads.
                return base.Read(buffer, offset, Math.Min(count, 100));
            }
        }

        [Fact]
        public void FindsDevicesByNameDeviceNameAndAddress()
        {
            // The order is the order in which the simulated devices are set up.
            Assert.Equal(new[] { "box3", "box4", "adaptor1", "x1" }, devices.FindDevices().Select(d => d.Name));
            Assert.Equal("box4", devices.FindDeviceAtIp(IPAddress.Parse("127.0.0.2")).Name);
            Assert.Equal("adaptor1", devices.FindDeviceByDeviceName("XMOS-1").Name);
            Assert.Null(devices.FindDeviceByName("nothing"));
        }

        [Fact]
        public void TargetDescriptionNamesDeviceAndModule()
        {
            using (var service = Service("box3"))
                Assert.Equal("IRNB_MK3 'box3' at 127.0.0.1", service.TargetDescription);
            using (var service = Service("adaptor1", 0))
                Assert.Equal("Module 0 on XMOS_USB 'adaptor1'", service.TargetDescription);
            using (var service = Service("x1"))
                Assert.Equal("RRX 'x1'", service.TargetDescription);
        }

        [Fact]
        public void ModuleTargetOnDeviceWithoutModulesIsRefused()
        {
            Assert.Throws<Exception>(() => Service("x1", 0));
        }

        [Fact]
        public void FlashSummaryComesFromJsonPieces()
        {
            using (var service = Service("box3"))
            {
                var info = service.GetFlashInfo();
                Assert.Equal("4.1.0", info.FirmwareVersion);
                Assert.Equal(4, info.Details.Length);
                Assert.Equal(0x10000, info.FlashInfoData.DataPartitionSize);
                Assert.StartsWith("Firmware Version: 4.1.0.\n  Capacity: 1114112 bytes.\n  Type: 'SST_26F064b' (103).", info.ToString());
            }
        }

        [Fact]
        public void FlashSummaryFallsBackToBinary()
        {
            using (var unknownJson = Service("adaptor1"))
            using (var binaryReply = Service("x1"))
            {
                // adaptor1's JSON is not understood, so the version stays null instead of
                // throwing. x1 answers in the binary form.
                Assert.Null(unknownJson.GetFlashInfo().FirmwareVersion);
                Assert.Equal("1.2.0", binaryReply.GetFlashInfo().FirmwareVersion);
            }
        }

        [Fact]
        public void UnknownFlashIdShowsAsManufacturerSpecific()
        {
            using (var service = Service("box4"))
                Assert.Contains("Type: 'fiManufacturerSpecific' (999).", service.GetFlashInfo().ToString());
        }

        [Fact]
        public void BinarySummaryWithAndWithoutOptionalParts()
        {
            // Three 32-bit values (0x1000, 7, 1), then one detail of four uints whose second, 100,
            // is read back as Size: 28 bytes in all.
            var head = BitConverter.GetBytes(0x1000u).Concat(BitConverter.GetBytes(7)).Concat(BitConverter.GetBytes(1))
                .Concat(new[] { 3u, 100u, 1u, 0u }.SelectMany(BitConverter.GetBytes)).ToArray();
            // With nothing after the head, the version and FlashInfoData stay null.
            var bare = InfoReader.GetFlashInfo(new NResponse { Data = head });
            Assert.Null(bare.FirmwareVersion);
            Assert.Null(bare.FlashInfoData);
            Assert.Equal(100u, bare.Details[0].Size);

            // A ushort length of 3 with the UTF-8 bytes of "1.0", then seven ints 1..7. The first
            // is read as NumDataPages, the last as MaxImageAddress.
            var full = head.Concat(BitConverter.GetBytes((ushort)3)).Concat(Encoding.UTF8.GetBytes("1.0"))
                .Concat(Enumerable.Range(1, 7).SelectMany(BitConverter.GetBytes)).ToArray();
            var info = InfoReader.GetFlashInfo(new NResponse { Data = full });
            Assert.Equal("1.0", info.FirmwareVersion);
            Assert.Equal(1, info.FlashInfoData.NumDataPages);
            Assert.Equal(7, info.FlashInfoData.MaxImageAddress);
        }

        [Fact]
        public void TiFirmwareOfModule()
        {
            using (var service = Service("box3", 1))
                Assert.Equal("3.3.1", service.GetTiCcFirmwareInfo().FirmwareVersion);
        }

        [Fact]
        public void ImageReadsBackUntilErased()
        {
            // Bytes 0..255 repeating, so a chunk stored at the wrong place shows in the
            // comparison.
            var image = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            using (var service = Service("box3"))
            {
                service.WriteImage(2, new TrickleStream(image));
                var read = new MemoryStream();
                service.ReadImage(2, read);
                Assert.Equal(image, read.ToArray());
                Assert.True(service.Erase(2));
                // After Erase, image 2 is reported missing; 9 is refused as out of range.
                Assert.Contains("No image with the number '2'", Assert.Throws<Exception>(() => service.ReadImage(2, new MemoryStream())).Message);
                Assert.Contains("Invalid image number given - '9'", Assert.Throws<Exception>(() => service.ReadImage(9, new MemoryStream())).Message);
            }
        }

        [Fact]
        public void FormattedConfigOnMkIIIOnly()
        {
            using (var service = Service("box3"))
            {
                service.WriteConfig(new MemoryStream(Encoding.UTF8.GetBytes("name=box3")));
                var read = new MemoryStream();
                service.ReadConfig(read);
                Assert.Equal("name=box3", Encoding.UTF8.GetString(read.ToArray()));
            }
            using (var service = Service("box4"))
                Assert.Throws<Exception>(() => service.WriteConfig(new MemoryStream(new byte[10])));
        }

        [Fact]
        public void RawConfigNeedsAFullBlock()
        {
            // The raw config is exactly 0x2000 = 8192 bytes; 0x1FFF, one byte short, is refused.
            var config = Enumerable.Range(0, 0x2000).Select(i => (byte)(i * 7)).ToArray();
            using (var service = Service("box4"))
            {
                Assert.Throws<Exception>(() => service.WriteConfig(new MemoryStream(new byte[0x1FFF]), false));
                service.WriteConfig(new MemoryStream(config), false);
                var read = new MemoryStream();
                service.ReadConfig(read, false);
                Assert.Equal(config, read.ToArray());
            }
        }

        [Fact]
        public void DataGoesInChunksAtTheirOffsetsAndWebDataWhole()
        {
            // A period of 251 divides no power of two, so a chunk written at a shifted offset
            // cannot match by chance.
            var data = Enumerable.Range(0, 2500).Select(i => (byte)(i % 251)).ToArray();
            using (var service = Service("adaptor1"))
            {
                service.WriteData(new byte[] { 9, 9 }, 0);
                // Written at offset 2, so the partition holds 9, 9 followed by data.
                service.WriteData(new MemoryStream(data), 2);
                service.WriteWebData(new MemoryStream(data));
            }
            var flash = Flash("adaptor1");
            Assert.Equal(new byte[] { 9, 9 }.Concat(data), flash.DataPartition);
            Assert.Equal(data, flash.WebData);
        }

        [Fact]
        public void FailedWritesAreRaised()
        {
            using (var service = Service("box4"))
            {
                // One write starting at 0x10000, and 2048 bytes from 0xFC00 that end at 0x10400,
                // must both fail.
                Assert.Throws<Exception>(() => service.WriteData(new byte[] { 1 }, 0x10000));
                Assert.Throws<Exception>(() => service.WriteData(new MemoryStream(new byte[2048]), 0xFC00));
            }
            // The default echo offset passes the handshake, so these writes fail on the device's
            // Failure reply.
            using (var service = new FirmwareService(new RrClient(new FailingDevice(), new ModuleTarget())))
            {
                Assert.Throws<Exception>(() => service.WriteWebData(new MemoryStream(new byte[10])));
                // Intel HEX: one 4-byte data record at address 0, then the end-of-file record.
                Assert.Throws<Exception>(() => service.WriteHex(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(":0400000001020304F2\n:00000001FF\n")))));
            }
        }

        [Fact]
        public void AWrongEchoRefusesTheOperation()
        {
            using (var service = new FirmwareService(new RrClient(new FailingDevice { EchoOffset = 2 }, new ModuleTarget())))
                Assert.Contains("did not answer the firmware echo", Assert.Throws<Exception>(() => service.Erase(1)).Message);
        }

        [Fact]
        public void HexRecordsAreCompressedAndEmptyOnesSkipped()
        {
            // The records at 0 and 4 are contiguous. The third holds only FF bytes.
            var hex = ":0400000001020304F2\n:0400040005060708DE\n:04000800FFFFFFFFFC\n:00000001FF\n";
            using (var service = Service("box3", 0))
                service.WriteHex(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(hex))));
            var records = ((ObvaRo4IPStreamIO)devices.FindDeviceByName("box3").GetObvaRo()).Modules[0].HexRecords;
            // Merged into one record: length 8, address 0, type 0, then the eight data bytes. The
            // all-FF record is not sent.
            Assert.Equal(new byte[] { 8, 0, 0, 0, 1, 2, 3, 4, 5, 6, 7, 8 }, records[0]);
            // The end-of-file record is sent as length 0, address 0, type 1.
            Assert.Equal(new byte[] { 0, 0, 0, 1 }, records[1]);
            Assert.Equal(2, records.Count);
        }

        [Fact]
        public void SoftResetNormalAndFactory()
        {
            using (var service = Service("x1"))
            {
                // A factory reset sets factory mode, and a plain reset clears it again.
                Assert.True(service.SoftReset(true));
                Assert.True(Flash("x1").FactoryMode);
                Assert.True(service.SoftReset());
                Assert.False(Flash("x1").FactoryMode);
            }
        }
    }
}
