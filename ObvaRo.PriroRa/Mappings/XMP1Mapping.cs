using System;
using ObvaRo.AVDeviceMngmt.Decode.Decoders.XMP1;

namespace ObvaRo.PriroRa.Mappings
{
    /// <summary>
    /// Helper class extension to produce an XMP-1 Mapping.
    /// </summary>
    public class XMP1Mapping : Mapping
    {
        #region Private types.

        /// <summary>
        /// The remote name for XMP-1.
        /// </summary>
        public const string xmp1Str = "XMP-1 ";

        /// <summary>
        /// Handle for the XMP-1 key data.
        /// </summary>
        protected int keyData;

        /// <summary>
        /// The 'remote' number of the XMP-1.
        /// </summary>
        protected int regNumber;

        /// <summary>
        /// Holds the key modifiers for this mapping.
        /// </summary>
        protected XMP1SignalKey.KeyModifier keyModifiers;

        #endregion

        /// <summary>
        /// Class constructor.
        /// </summary>
        public XMP1Mapping() {}

        /// <summary>
        /// Constructor with arguments for this mapping.
        /// </summary>
        /// <param name="regNumber">Registration number to use for this mapping.</param>
        /// <param name="keyData">Key data to use for this mapping.</param>
        /// <param name="keyModifiers">Key modifiers to use for this mapping.</param>
        public XMP1Mapping(int regNumber, int keyData, XMP1SignalKey.KeyModifier keyModifiers)
        {
            // Key data is written to the field directly, so the constructor bypasses the 0–255
            // clamp in KeyData.
            this.regNumber = regNumber;
            this.keyData = keyData;
            KeyModifiers = keyModifiers;
        }

        /// <summary>
        /// Gets and Sets the registration number of the XMP-1 to receive signals from.
        /// </summary>
        public int RegNumber
        {
            get { return regNumber; }
            set
            {
                if (regNumber == value) return;
                regNumber = value;
            }
        }

        /// <summary>
        /// Gets and Sets the key data (KEY CODE) for the XMP-1 signals of interest.
        /// </summary>
        public int KeyData
        {
            get { return keyData; }
            set
            {
                if (keyData == value) return;
                // Out-of-range values are clamped rather than rejected, e.g. 300 becomes 255 and
                // -4 becomes 0.
                if (value < 0)
                {
                    keyData = 0;
                }
                else if (value > 255)
                {
                    keyData = 255;
                }
                else
                {
                    keyData = value;
                }
            }
        }

        /// <summary>
        /// Gets and Sets the key modifier for this mapping.
        /// </summary>
        public XMP1SignalKey.KeyModifier KeyModifiers
        {
            get { return keyModifiers; }
            set
            {
                if (keyModifiers == value) return;
                keyModifiers = value;
            }
        }

        /// <summary>
        /// Overloaded property to return the XMP-1 number.
        /// </summary>
        public override String RemoteName
        {
            // Derived from the registration number, e.g. 3 gives "XMP-1 3"; the setter ignores
            // writes so deserialisation or base code cannot overwrite it.
            get { return XMP1Mapping.xmp1Str + RegNumber; }
            set { }
        }

        /// <summary>
        /// Overloaded property to return the XMP-1 key correctly formatted.
        /// </summary>
        public override String RemoteButton
        {
            get
            {
                if (KeyModifiers == XMP1SignalKey.KeyModifier.NONE)
                {
                    return keyData.ToString();
                }
                
                // With modifiers the button reads like "12 <SHIFT>"; without, just "12".
                return string.Format("{0} <{1}>", keyData, KeyModifiers);
            }
            set { }
        }

        /// <summary>
        /// Overridden clone, since XMP-1 mappings have more members than the generic Mapping.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Goes through the property setters, so a cloned KeyData is clamped; a null Action
            // throws.
            return new XMP1Mapping
            {
                RegNumber = RegNumber,
                KeyData = KeyData,
                Action = Action.Clone(),
                KeyModifiers = KeyModifiers
            };
        }
    }
}
