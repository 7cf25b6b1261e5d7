using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ObvaRo.FlashLib;
using ObvaRo.ObvaRo4.StreamIO.IP;
using Xunit;

namespace ObvaRo.Tests
{
    public class FirmwareUpdateTests : SimulatedDevicesTest
    {
        private static readonly ProductDescriptor netBox = new ProductDescriptor { Pid = ProductDescriptor.ProductId.IRNB4, Version = new Version(4, 0) };

        /// <summary>
        /// Builds a firmware zip with an image entry named like the zip without ".zip" (1500
        /// bytes), "web_data.bin" (700 bytes) and an "Info.xml" carrying productId and target. In
        /// these tests productId 4 is accepted for netBox and 6 is refused.
        /// </summary>
        private static string FirmwareZip(string name, int productId, string target = "GNUEABI")
        {
            var zip = Path.Combine(Folder, name + ".zip");
            // ZipArchiveMode.Create fails on an existing file, so a zip left by an earlier run is
            // removed first. File.Delete does nothing when the file is absent.
            File.Delete(zip);
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // The writer is disposed before the next entry is created, so each entry is
                // flushed. ASCII characters make 1500 characters exactly 1500 bytes.
                using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                    writer.Write(new string('i', 1500));
                using (var writer = new StreamWriter(archive.CreateEntry("web_data.bin").Open()))
                    writer.Write(new string('w', 700));
                using (var writer = new StreamWriter(archive.CreateEntry("Info.xml").Open()))
                    writer.Write("<FirmwareInfo><FwVersion>4.1.0</FwVersion><Product><ID>" + productId + "</ID><Versions><ID>4</ID></Versions></Product><Target>" + target + "</Target></FirmwareInfo>");
            }
            return zip;
        }

        [Fact]
        public void FlashInfoVersionAndFileDialog()
        {
            var box = new DeviceService().FindDeviceByName("box3");
            Assert.Equal(new Version(4, 1, 0), FirmwareUpdateUtil.GetFirmwareVersion(FirmwareUpdateUtil.GetFlashInfo(box, false, null).FirmwareVersion));
            Assert.Equal("Zip BIN Files|irnb4.*.bin.zip", FirmwareUpdateUtil.OpenFirmwareFileDialog(ProductDescriptor.ProductId.IRNB4, false, "bin").Filter);
            Assert.Equal("Zip HEX Files|RF4CE_TI*.*.hex.zip", FirmwareUpdateUtil.OpenFirmwareFileDialog(ProductDescriptor.ProductId.RF4CE, true, "hex").Filter);
        }

        [Fact]
        public void ZipSizeCountsImageAndWebData()
        {
            // 2200 = 1500 image bytes + 700 web data bytes; Info.xml is not counted.
            Assert.Equal(2200, FirmwareUpdateUtil.GetZipFileSize(FirmwareZip("irnb4.box3.410.bin", 4)));
        }

        [Fact]
        public void DownloadFetchesTheNamedFile()
        {
            var listener = new HttpListener();
            // HttpListener prefixes must end with '/'. Requests under /fw/ reach this listener.
            listener.Prefixes.Add("http://127.0.0.1:18731/fw/");
            listener.Start();
            try
            {
                // Serves exactly one request and echoes its path as the body, so the test can
                // check which URL the download asked for.
                var served = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    var body = Encoding.ASCII.GetBytes(context.Request.Url.AbsolutePath);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                FirmwareUpdateUtil.DownloadBaseUrl = "http://127.0.0.1:18731/fw";
                // The Guid makes the name unique per run. Version 5.2.1 becomes "521" in the file
                // name, and the quoted text becomes the middle part.
                var file = FirmwareUpdateUtil.Download("Firmware 5.2.1 for 'test" + Guid.NewGuid().ToString("N") + "'", "bin", ProductDescriptor.ProductId.IRNB4, false);
                // A bounded wait, so a request that never arrives cannot hang the test.
                served.Wait(5000);
                Assert.Equal("/fw/" + Path.GetFileName(file), File.ReadAllText(file));
                Assert.Matches(@"^irnb4\.test\w+\.521\.bin\.zip$", Path.GetFileName(file));
                File.Delete(file);
            }
            finally
            {
                // Closing in finally frees the fixed port even when an assertion fails.
                listener.Close();
            }
        }

        [Fact]
        public void InstallationWritesImageAndWebDataThenResets()
        {
            var box = new DeviceService().FindDeviceByName("box4");
            var device = (ObvaRo4IPStreamIO)box.GetObvaRo();
            // Taken before installing, because the test expects exactly two more resets.
            var resets = device.Flash.Resets;
            var zip = FirmwareZip("irnb4.box4.410.bin", 4);
            FirmwareUpdateUtil.Installation(box, new FirmwareUpdateUtil.FirmwareProperties { ProductDescriptor = netBox, IsFactoryMode = true }, zip);
            Assert.Equal(1500u, FirmwareUpdateUtil.GetFlashInfo(box, false, null).Details[1].Size);
            Assert.Equal(700, device.Flash.WebData.Length);
            Assert.Equal(resets + 2, device.Flash.Resets);
            // "Installing" plus six spaces makes 16 characters before "firmware...".
            Assert.Equal("Installing      firmware...", device.DisplayedText);
            // The extracted image (the zip path without ".zip") must be gone after installing.
            Assert.False(File.Exists(zip.Replace(".zip", "")));
        }

        [Fact]
        public void InstallationRefusesIncompatibleFirmware()
        {
            var box = new DeviceService().FindDeviceByName("box3");
            var zip = FirmwareZip("irnb4.box3.410.bin", 6);
            // Product 6 in Info.xml does not match netBox, so installation throws before writing.
            var error = Assert.Throws<Exception>(() => FirmwareUpdateUtil.Installation(box, new FirmwareUpdateUtil.FirmwareProperties { ProductDescriptor = netBox }, zip));
            Assert.Equal("The selected firmware is not compatible with the current firmware.", error.Message);
            // The extracted image is removed on refusal too.
            Assert.False(File.Exists(zip.Replace(".zip", "")));
        }

        [Fact]
        public void CompatibilityCheckComparesProductVersionMicroAndFlash()
        {
            // Compatible with netBox only through Versions { 4 }; the micro type is TIVA and the
            // flash ID is 103.
            var info = new FirmwareInfo { Product = new FirmwareInfo.ProductInfo { ID = 4, Versions = new[] { 4 } }, Target = DeviceInfo.MicroTypeEnum.TIVA, FlashID = 103 };
            // Micro type and flash ID are optional; each is compared only when given.
            FirmwareUpdateUtil.CompatibilityCheck(info, netBox);
            FirmwareUpdateUtil.CompatibilityCheck(info, netBox, DeviceInfo.MicroTypeEnum.TIVA);
            FirmwareUpdateUtil.CompatibilityCheck(info, netBox, 103);
            // Version 3.0 is not in Versions { 4 }.
            Assert.Throws<Exception>(() => FirmwareUpdateUtil.CompatibilityCheck(info, new ProductDescriptor { Pid = ProductDescriptor.ProductId.IRNB4, Version = new Version(3, 0) }));
            Assert.Throws<Exception>(() => FirmwareUpdateUtil.CompatibilityCheck(info, netBox, DeviceInfo.MicroTypeEnum.XMOS));
            Assert.Throws<Exception>(() => FirmwareUpdateUtil.CompatibilityCheck(info, netBox, 7));
        }
    }
}
