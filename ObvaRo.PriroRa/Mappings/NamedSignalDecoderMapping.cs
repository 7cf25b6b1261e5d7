using System;
using System.Xml.Serialization;
using ObvaRo.AVDeviceMngmt.Decode;

namespace ObvaRo.PriroRa.Mappings
{
    /// <summary>
    /// Helper class extension to produce an external application Mapping.
    /// </summary>
    [Serializable]
    public class NamedSignalDecoderMapping : Mapping
    {
        /// <summary>
        /// Used to decode signals from a Named Signal Decoder prior to
        /// looking up the correct signal action.
        /// NOTE - this is the only way of looking up named signals. There are no learnt signals.
        /// </summary>
        [XmlIgnore]
        public INamedSignalDecoder NamedSignalDecoder { get; set; }

        /// <summary>
        /// Overridden clone to ensure clone of new class.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // The action is cloned but the decoder is shared between the original and the copy; a
            // null Action throws here.
            return new NamedSignalDecoderMapping {RemoteName = this.RemoteName, RemoteButton = this.RemoteButton, Action = this.Action.Clone(), NamedSignalDecoder = this.NamedSignalDecoder};
        }
    }
}
