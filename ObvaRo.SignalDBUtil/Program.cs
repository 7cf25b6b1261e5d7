using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using ObvaRo.AVDeviceMngmt;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.SignalDBUtil.Options;
using ObvaRo.Util;

namespace ObvaRo.SignalDBUtil
{
  public static class Program
  {
    /// <summary>
    /// Opens the decode window on the first input device found and the signal database given as
    /// the argument, or the last one when LoadLastFile is on.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      Application.Run(CreateDecodeForm(args));
    }

    public static DecodeForm CreateDecodeForm(string[] args)
    {
      // A file argument also becomes LastFile, so it is remembered as the last file used.
      if (args.Length > 0)
        OptionValues.LastFile = Path.GetFullPath(args[0]);
      AVDeviceDB avDeviceDB = new AVDeviceDB();
      if (args.Length > 0 || (OptionValues.LoadLastFile && File.Exists(OptionValues.LastFile)))
      {
        // An unreadable or invalid file throws here, before any window opens.
        using (StreamReader reader = new StreamReader(OptionValues.LastFile))
          avDeviceDB = (AVDeviceDB) new XmlSerializer(typeof (AVDeviceDB)).Deserialize(reader);
      }
      // With IrNetBox search off, only RR3, XMOS USB and RRX devices are looked for.
      LocationInfo[] found = OptionValues.IncludeIrNetBoxInSearch ? RRUtil.FindRedRats() : RRUtil.FindRedRats(LocationInfo.ObvaRoType.RR3 | LocationInfo.ObvaRoType.XMOS_USB | LocationInfo.ObvaRoType.RRX);
      // USB X devices are wrapped as ObvaRoX, others not implementing IObvaRo3 are dropped, and
      // the result is null when nothing is found.
      IObvaRo3 rr3 = found.Select(li => li.GetObvaRo()).Select(rr => rr is ObvaRoXUsbDevice ? ObvaRoX.GetInstance((ObvaRoXUsbDevice) rr) : rr).OfType<IObvaRo3>().FirstOrDefault();
      return new DecodeForm(rr3, avDeviceDB);
    }
  }
}
