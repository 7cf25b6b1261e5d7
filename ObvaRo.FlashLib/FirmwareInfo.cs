/*
 * An XML-serializable description of a firmware package: its name, version and notes, the product
 * it is built for, the target micro type and an optional flash ID.
 */
namespace ObvaRo.FlashLib
{
   using ObvaRo.ObvaRo4.StreamIO;
   using ObvaRo.RRSystem.FlashLib;
   using System;
   using System.Xml.Serialization;

   [XmlRoot("FirmwareInfo")]
   public class FirmwareInfo
   {
      /// <summary>
      /// Product ID with the version IDs it covers; Versions is written as repeated ID elements.
      /// </summary>
      public struct ProductInfo
      {
         public int ID;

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

      public int? FlashID;
      public byte Variance;
      public string Notes;
      public string Timestamp;
   }
}
