using System.Xml.Serialization;
using ObvaRo.PriroRa.Mappings.Actions;

namespace ObvaRo.PriroRa.Mappings
{
    /// <summary>
    /// Ties a signal, named by its remote and button, to the action it causes.
    /// </summary>
    [System.Serializable]
    [XmlInclude(typeof(XMP1Mapping))]
    [XmlInclude(typeof(NamedSignalDecoderMapping))]
    public class Mapping
    {
        public virtual string RemoteName { get; set; }

        public virtual string RemoteButton { get; set; }

        public Action Action { get; set; }

        public virtual object Clone()
        {
            return new Mapping { RemoteName = RemoteName, RemoteButton = RemoteButton, Action = Action.Clone() };
        }
    }
}
