using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.RRSystem.FlashLib;
using System;
using System.Xml.Serialization;

namespace ObvaRo.FlashLib
{
   /// <summary>
   /// XML description of a firmware package, with the root element FirmwareInfo.
   /// </summary>
   [XmlRoot("FirmwareInfo")]
    public class FirmwareInfo
    {
        public struct ProductInfo
        {
            public int ID;
            /// <summary>
            /// Serialised as an array of ID elements.
            /// </summary>
            [XmlArrayItem("ID")]
            public int[] Versions;
        }

        [XmlArrayItem("Version")]
        public string[] FactoryCompatibility;
        public string FwVersion;
        public string Copyright;
        public string Name;
        public string FwString;
        public ProductInfo Product;
        public DeviceInfo.MicroTypeEnum Target;

        /// <summary>
        /// Nullable so that the element may be left out.
        /// </summary>
        public int? FlashID;
        public byte Variance;
        public string Notes;
        public string Timestamp;
    }
}
