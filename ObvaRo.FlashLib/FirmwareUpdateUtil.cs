/*
 * Downloads, checks and installs zipped firmware packages on devices through a FirmwareService
 * created for each device. Download builds a file name from a version string, a product prefix and
 * a quoted target, then fetches the zip into the temp folder or reuses a copy already there.
 * Installation opens the zip and requires an image entry named like the zip without '.zip'; IRNB4
 * packages also need web_data.bin. It then checks Info.xml against the device, writes the image as
 * hex or binary, writes web data for IRNB4 and RRX, and soft-resets. Installation and
 * GetZipFileSize both delete the extracted image path in a finally block and rethrow any failure
 * as a plain Exception.
 */
using ObvaRo.FlashLib.FirmwareService;
using ObvaRo.FlashLib.Flash;
using ObvaRo.Module;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.USB.Xmos;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace ObvaRo.FlashLib
{
    public class FirmwareUpdateUtil
    {        
        /// <summary>
        /// Matches the first dotted number run with at least two parts, so 'v1.2.3 build' gives
        /// '1.2.3', while a lone '7' gives no match.
        /// </summary>
        private static readonly Regex pattern = new Regex(@"\d+(\.\d+)+");
        
        /// <summary>
        /// Shared by every caller; Installation clears it at the start and sets it only after the
        /// final reset, so its finally block can tell success from failure.
        /// </summary>
        private static bool installComplete = false;

        /// <summary>
        /// Where firmware files are downloaded from.
        /// </summary>
        public static string DownloadBaseUrl { get; set; } = "https://www.vendor.example/downloads/firmware";

        /// <summary>
        /// Opens a service only to read the flash info and disposes it before returning.
        /// </summary>
        public static Flash.FlashInfo GetFlashInfo(LocationInfo locInfo, bool isModule, int? moduleId)
        {
            var moduleTarget = new ModuleTarget { IsTarget = isModule, ModuleId = moduleId };

            using (FirmwareService.FirmwareService ftFlash = FirmwareServiceFactory.CreateFirmwareService(locInfo, moduleTarget))
            {
                return ftFlash.GetFlashInfo();
            }
        }

        /// <summary>
        /// Example: IRNB4 with extension 'bin' gives the filter 'Zip BIN Files|irnb4.*.bin.zip'.
        /// </summary>
        public static OpenFileDialog OpenFirmwareFileDialog(ProductDescriptor.ProductId productId, bool isSecondary, string extension)
        {
            return new OpenFileDialog()
            {
                Filter = string.Format("Zip {0} Files|{1}.*.{2}.zip", extension.ToUpper(), GetFilePrefix(productId, isSecondary), extension)
            };
        }
        
        /// <summary>
        /// A product not listed gets an empty prefix, giving a filter such as '.*.bin.zip'; the '*'
        /// in some prefixes serves the dialog and is stripped when building download names.
        /// </summary>
        private static string GetFilePrefix(ProductDescriptor.ProductId productId, bool isSecondary)
        {
            var prefix = "";
            switch (productId)
            {
                case ProductDescriptor.ProductId.FTUSB:
                    prefix = "*.r";
                    break;
                case ProductDescriptor.ProductId.USBADP:
                    prefix = "USB_Adpt-1";
                    break;
                case ProductDescriptor.ProductId.RF4CE:
                    prefix = isSecondary ? "RF4CE_TI*" : "RF1";
                    break;
                case ProductDescriptor.ProductId.IRNB4:
                    prefix = "irnb4";
                    break;
                case ProductDescriptor.ProductId.BTXDUAL:
                    prefix = "BT-Dual";
                    break;
                case ProductDescriptor.ProductId.RRX:
                    prefix = "rrx";
                    break;
            }

            return prefix;
        }

        public static Version GetFirmwareVersion(string firmwareInfo)
        {
            Version fwVersion;
            // Input with no version run yields an empty string, which TryParse rejects.
            string fwVersionString = pattern.Match(firmwareInfo).Value;

            // The FormatException is caught at once and wrapped, so a missing version reaches
            // callers as a plain Exception with the format error inside it.
            try
            {
                if (!Version.TryParse(fwVersionString, out fwVersion))
                    throw new FormatException("No version number in '" + firmwareInfo + "'.");
            }
            catch (Exception ex)
            {
                throw new Exception("An error has occurred while reading the device's firmware version number - please contact ObvaRo support - support@vendor.example", ex);
            }
            return fwVersion;
        }

        private static string GetFirmwareFileName(string selFwInfo, string extension, ProductDescriptor.ProductId productId,
            bool isSecondary)
        {
            // Dots are removed, so version '1.2.3' appears as '123' in the file name.
            var fwVersionString = pattern.Match(selFwInfo).Value.Replace(".", string.Empty);
            var prefix = GetFilePrefix(productId, isSecondary);
            // Stripping the wildcard turns '*.r' into '.r' and 'RF4CE_TI*' into 'RF4CE_TI'.
            if (prefix.Contains('*'))
            {
                prefix = prefix.Replace("*", string.Empty);
            }
            // Takes the text between the first pair of single quotes; without quotes the target is
            // empty.
            var target = Regex.Match(selFwInfo, @"\'([^']*)\'").Groups[1].Value;

            string fileNameCandidate;
            // FTUSB puts the target before its prefix: target 'abc', version '1.2' and extension
            // 'hex' give 'abc.r.12.hex'. IRNB4 with extension 'bin' gives 'irnb4.abc.12.bin'.
            if (productId == ProductDescriptor.ProductId.FTUSB)
            {
                fileNameCandidate = target + prefix;
            }
            else
            {
                fileNameCandidate = prefix + "." + target;
            }
            return string.Format("{0}.{1}.{2}", fileNameCandidate, fwVersionString, extension);
        }

        /// <summary>
        /// Measures the uncompressed size by copying the whole entry into memory; a missing entry
        /// counts as zero.
        /// </summary>
        private static long GetFileSize(ZipArchiveEntry file)
        {
            if (file != null)
            {
                using (Stream stream = file.Open())
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.Length;
                }
            }
            return 0;
        }

        public static long GetZipFileSize(string fileFullNameZip)
        {
            // Replace removes every '.zip' in the path, not only the suffix; the result names both
            // the image entry and the path deleted afterwards.
            var fileFullName = fileFullNameZip.Replace(".zip", "");
        
            long totalFileSize = 0;
            var sizeRead = false;
            string err = "";
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(fileFullNameZip))
                {
                    // SingleOrDefault throws when two entries share a name; that error is caught
                    // below and rethrown with only its message.
                    ZipArchiveEntry image = archive.Entries.SingleOrDefault(im => im.Name.Equals(Path.GetFileName(fileFullName)));
                    ZipArchiveEntry webData = archive.Entries.SingleOrDefault(web => web.Name.Equals("web_data.bin"));

                    totalFileSize = GetFileSize(image) + GetFileSize(webData);

                    sizeRead = true;
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
            finally
            {
                // Runs whether or not reading worked; a failure is rethrown as an Exception
                // carrying only the original message, with no inner exception.
                if (File.Exists(fileFullName))
                    File.Delete(fileFullName);
                if (!sizeRead)
                    throw new Exception(err);
            }
            return totalFileSize;
        }

        public static string Download(string selFwInfo, string extension, ProductDescriptor.ProductId productId, bool isSecondary)
        {            
            string fileNameCandidate = GetFirmwareFileName(selFwInfo, extension, productId, isSecondary) + ".zip";

            string baseUrl = DownloadBaseUrl;
            // Files are all on server root.
            string tempFilePath = Path.GetTempPath();
            string fileFullName = tempFilePath + fileNameCandidate;
            // A zip already in the temp folder is reused without checking its contents.
            if (File.Exists(fileFullName))
            {
                return fileFullName;
            }
            string remoteUri = String.Format("{0}/{1}", baseUrl, fileNameCandidate);
            // Downloads straight into the final temp path; a failed download throws from
            // WebClient.
            using (WebClient webClient = new WebClient())
                webClient.DownloadFile(remoteUri, fileFullName);

            return fileFullName;
        }

        public static void Installation(LocationInfo locInfo, FirmwareProperties fwProperties, 
            string fileFullNameZip, Action<int> writeImageProgress = null, Action<int> writeWebDataProgress = null)
        {
            // RF4CE and BTXDUAL are addressed as modules, so services target the module given by
            // ModuleId.
            bool isModule = (fwProperties.ProductDescriptor.Pid == ProductDescriptor.ProductId.RF4CE || fwProperties.ProductDescriptor.Pid == ProductDescriptor.ProductId.BTXDUAL);
            string fileFullName = fileFullNameZip.Replace(".zip", "");
            // Cleared before any work, so an earlier successful run cannot hide a failure in this
            // one.
            installComplete = false;
            var moduleTarget = new ModuleTarget { IsTarget = isModule, ModuleId = fwProperties.ModuleId };
            string err = "";
            Exception cause = null;
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(fileFullNameZip))
                {
                    string fileName = Path.GetFileName(fileFullName);
                    string ext = Path.GetExtension(fileName);
                    ZipArchiveEntry image = archive.Entries.SingleOrDefault(im => im.Name.Equals(fileName));
                    ZipArchiveEntry webData = archive.Entries.SingleOrDefault(web => web.Name.Equals("web_data.bin"));
                    // Every package needs the image entry; only IRNB4 also requires web data.
                    if (image == null || (fwProperties.ProductDescriptor.Pid == ProductDescriptor.ProductId.IRNB4 && webData == null))
                        throw new Exception(string.Format("Firmware version: {0} is not in the correct format - please contact ObvaRo support - support@vendor.example",
                            Path.GetFileName(fileFullName)));
                    
                    var infoFile = archive.Entries.SingleOrDefault(e => e.Name.Equals("Info.xml"));
                    // A package without Info.xml fails here, and the finally block rethrows using
                    // this exception's message.
                    if (infoFile == null)
                        throw new NullReferenceException();
                    var fi = DeserializeXml(infoFile);
                    
                    // The check depends on the device. FTUSB compares the flash chip id read from
                    // the device. GNUEABI packages compare only the product id and major version.
                    // Any other target must also match the device's micro type.
                    if (fwProperties.ProductDescriptor.Pid == ProductDescriptor.ProductId.FTUSB)
                    {
                        Flash.FlashInfo ftFlashInfo = GetFlashInfo(locInfo, isModule, fwProperties.ModuleId);

                        CompatibilityCheck(fi, fwProperties.ProductDescriptor, ftFlashInfo.FlashId);
                    }
                    else if (fi.Target == DeviceInfo.MicroTypeEnum.GNUEABI)
                    {
                        CompatibilityCheck(fi, fwProperties.ProductDescriptor);
                    }
                    else
                    {
                        CompatibilityCheck(fi, fwProperties.ProductDescriptor, fwProperties.MicroType);

                    }
                    
                    // A fresh service is opened for writing; for FTUSB, GetFlashInfo has already
                    // opened and disposed its own service.
                    using (var firmwareService = FirmwareServiceFactory.CreateFirmwareService(locInfo, moduleTarget))
                    {
                        WriteFirmware(fwProperties, firmwareService, ext, image, fileFullName, writeImageProgress);

                        // Web data is written only for IRNB4 and RRX, and only after the main
                        // image.
                        if (fwProperties.ProductDescriptor.Pid == ProductDescriptor.ProductId.IRNB4 || fwProperties.ProductDescriptor.Pid == ProductDescriptor.ProductId.RRX)
                        {
                            // In factory mode the device is rebooted out of factory state between
                            // the image write and the web data write.
                            if (fwProperties.IsFactoryMode)
                            {
                                RebootOutOfFactory(firmwareService, locInfo.GetObvaRo());
                            }
                            WriteWebData(firmwareService, webData, writeWebDataProgress);
                        }

                        // The pause before disposal is 5 seconds in factory mode and 2 seconds
                        // otherwise.
                        firmwareService.SoftReset(false);
                        Thread.Sleep(fwProperties.IsFactoryMode ? 5000 : 2000);
                    }
                }
                installComplete = true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                cause = ex;
            }
            finally
            {
                // The hex path extracts the image to this path, so it is removed whatever the
                // outcome; any failure is rethrown with the original as its inner exception.
                if (File.Exists(fileFullName))
                    File.Delete(fileFullName);
                if (!installComplete)
                    throw new Exception(err, cause);
            }
        }

        private static void WriteFirmware(FirmwareProperties fwProperties, FirmwareService.FirmwareService firmwareService, string ext, ZipArchiveEntry image, string fileFullName, Action<int> writeImageProgress)
        {
            // BTXDUAL gets a soft reset with true before any write; FirmwareService defines what
            // the flag means.
            if (fwProperties.ProductDescriptor.Pid == ProductDescriptor.ProductId.BTXDUAL)
            {
                firmwareService.SoftReset(true);
            }

            // The image's extension picks the format: '.hex' is sent as text through WriteHex and
            // returns without the 500 ms pause that follows a binary write.
            if (ext.Equals(".hex"))
            {
                WriteHex(firmwareService, image, fileFullName, fwProperties.ModuleId, writeImageProgress);
                return;
            }
            else
            {
                WriteImage(firmwareService, image, writeImageProgress);
            }

            Thread.Sleep(500);
        }

        /// <summary>
        /// Resets the device and reconnects if needed, then shows install activity. MKIV devices
        /// display a text message, and X devices get all three LED colour values set to 255.
        /// </summary>
        private static void RebootOutOfFactory(FirmwareService.FirmwareService firmwareService, IObvaRo rr)
        {
            firmwareService.SoftReset(false);
            if (!rr.IsConnected())
            {
                rr.Connect();
            }
            if (LocationInfo.IsMKIV(rr.LocationInformation.RRType))
            {
                ((IObvaRo4_IV)rr).DisplayText("Installing" + new string(' ', 6) + "firmware...");
            }
            else if (LocationInfo.IsObvaRoX(rr.LocationInformation.RRType))
            {
                // A USB device object is wrapped through ObvaRoX.GetInstance; any other X device
                // is cast directly.
                var obvaRoX = rr is ObvaRoXUsbDevice ? ObvaRoX.GetInstance((ObvaRoXUsbDevice) rr) : (ObvaRoX) rr;
                obvaRoX.SetLedColor(255, 255, 255);
            }
        }

        /// <summary>
        /// Buffers the entry in memory and rewinds it to position 0 so the serializer reads the
        /// Info.xml contents from the start.
        /// </summary>
        public static FirmwareInfo DeserializeXml(ZipArchiveEntry file)
        {
            using (Stream stream = file.Open())
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                ms.Position = 0;
                XmlSerializer xmlSer = new XmlSerializer(typeof(FirmwareInfo));
                XmlReader xReader = XmlReader.Create(ms);
                return (FirmwareInfo)xmlSer.Deserialize(xReader);
            }
        }

        /// <summary>
        /// Passes only when the package's product id equals the device pid and its version list
        /// contains the device's major version.
        /// </summary>
        public static void CompatibilityCheck(FirmwareInfo newFi, ProductDescriptor pd)
        {
            if (newFi.Product.ID != (int)pd.Pid ||
                !newFi.Product.Versions.Contains(pd.Version.Major))
            {
                throw new Exception("The selected firmware is not compatible with the current firmware.");
            }
        }

        /// <summary>
        /// Applies the same product and version check, and the package target must also equal the
        /// device micro type.
        /// </summary>
        public static void CompatibilityCheck(FirmwareInfo newFi, ProductDescriptor pd, DeviceInfo.MicroTypeEnum microType)
        {
            if (newFi.Product.ID != (int)pd.Pid ||
                !newFi.Product.Versions.Contains(pd.Version.Major) ||
                newFi.Target != microType)
            {
                throw new Exception("The selected firmware is not compatible with the current firmware.");
            }
        }

        /// <summary>
        /// Applies the same product and version check, and the package flash id must also equal the
        /// chip id; both being null also counts as equal.
        /// </summary>
        public static void CompatibilityCheck(FirmwareInfo newFi, ProductDescriptor pd, int? flashId)
        {
            if (newFi.Product.ID != (int)pd.Pid ||
                !newFi.Product.Versions.Contains(pd.Version.Major) ||
                newFi.FlashID != flashId)
            {
                throw new Exception("The selected firmware is not compatible with the current firmware.");
            }
        }

        /// <summary>
        /// Buffers the whole entry so the service gets a seekable stream at position 0; the image
        /// is written to image number 1.
        /// </summary>
        private static void WriteImage(FirmwareService.FirmwareService firmwareService, ZipArchiveEntry file,
            Action<int> writeProgress = null)
        {
            using (Stream stream = file.Open())
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                ms.Position = 0;
                firmwareService.WriteImage(1, ms, writeProgress);
            }
        }

        private static void WriteWebData(FirmwareService.FirmwareService firmwareService, ZipArchiveEntry file,
            Action<int> writeProgress = null)
        {
            // Uses the same buffering as WriteImage, then hands the stream over as web data.
            using (Stream stream = file.Open())
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                ms.Position = 0;
                firmwareService.WriteWebData(ms, writeProgress);
            }
        }

        private static void WriteHex(FirmwareService.FirmwareService firmwareService, ZipArchiveEntry file, string fileFullName, int? moduleId,
            Action<int> writeProgress = null)
        {
            // The stale file is removed first because ExtractToFile without overwrite throws if
            // the path exists.
            if (File.Exists(fileFullName))
            {
                File.Delete(fileFullName);
            }
            file.ExtractToFile(fileFullName);

            using (StreamReader stream = System.IO.File.OpenText(fileFullName))
            {
                // The module id goes through its string form into a byte, so it must lie between 0
                // and 255.
                byte module = Byte.Parse(moduleId.ToString());
                firmwareService.WriteHex(stream, module, writeProgress);
                stream.Close();
            }
        }

        /// <summary>
        /// Describes the target for Installation. Pid and version drive the file checks and the
        /// flow, MicroType and ModuleId feed the compatibility check and module addressing, and
        /// IsFactoryMode selects the reboot step and the longer pause.
        /// </summary>
        public struct FirmwareProperties
        {
            public ProductDescriptor ProductDescriptor { get; set; }
            public DeviceInfo.MicroTypeEnum MicroType { get; set; }
            public ModuleFactory.ModuleType ModuleType { get; set; } 
            public int? ModuleId { get; set; }
            public bool IsSecondary { get; set; }
            public bool IsFactoryMode { get; set; }
        }
    }
}
