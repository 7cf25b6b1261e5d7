using System;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.AVDeviceMngmt;
using ObvaRo.AVDeviceMngmt.Decode.Decoders.XMP1;
using ObvaRo.PriroRa.Mappings.Actions;
using Action = ObvaRo.PriroRa.Mappings.Actions.Action;
using ObvaRo.IR;

namespace ObvaRo.PriroRa.Mappings
{
    /// <summary>
    /// Class containing a set of mappings. Essientally, a mapping tells ObvaRo what to do
    /// when a particular signal is received. A MappingSet is a set of these; see the Mapping
    /// class for more information.
    /// </summary>
    public class MappingSet
    {
        /// <summary>
        /// List of Mappings defining the mapping set. Updating this does NOT trigger a DataChanged event.
        /// </summary>
        protected List<Mapping> mappings; 

        /// <summary>
        /// Lookup of action for a particular signal. Creation is lazy; speeds up event processing.
        /// </summary>
        protected Dictionary<SignalKey, Mapping> actionLookup;

        /// <summary>
        /// Database for holding mapping signals for a particular ObvaRo.
        /// </summary>
        protected AVDeviceDB signalDB;

        /// <summary>
        /// The name set by the user.
        /// </summary>
        protected string name;

        /// <summary>
        /// The type of object/being controlled.
        /// </summary>
        protected string application;

        /// <summary>
        /// Event executed when this set's data is changed.
        /// Note that the small classes that hang off of a MappingSet DO NOT execute a DataChanged event.
        /// This is the responsibility of the caller.
        /// </summary>
        public event EventHandler DataChanged;
        
        /// <summary>
        /// THe default constructor.
        /// </summary>
        public MappingSet()
        {
            // The set starts with an empty signal database and an empty mapping list, so neither
            // field is ever null after construction unless SignalDB is assigned null.
            signalDB = new AVDeviceDB();
            mappings = new List<Mapping>(); 
        }

        /// <summary>
        /// Fires the DataChanged event.
        /// </summary>
        protected void OnDataChanged()
        {
            // Every mutation funnels through here, so dropping the cached lookup means the next
            // GetMappingAction rebuilds it from the current list; the Mappings setter drops it
            // too.
            actionLookup = null;            // Clear the lookup structure, since we have now changed the mappings.
            if (DataChanged != null)
            {
                EventArgs e = new EventArgs();
                DataChanged(this, e); // pass on the event
            }
        }

        /// <summary>
        /// A reference the the signal database associated with this mapping set.
        /// </summary>
        public AVDeviceDB SignalDB
        {
            get { return signalDB; }
            set { signalDB = value; }
        }

        /// <summary>
        /// Determines if the supplied signal is already stored in the signal database.
        /// </summary>
        /// <param name="devName">The name of the AVDevice / Remote the signal is stored against.</param>
        /// <param name="sig">The signal to test whether is exists.</param>
        /// <returns></returns>
        public bool CheckForSignal(string devName, IRPacket sig)
        {
            // Returns false when either the device or the named signal is absent; a null sig would
            // throw when its Name is read.
            AVDevice dev = signalDB.GetAVDevice(devName);
            if (dev != null && dev.GetSignal(sig.Name) != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Check for mapping conflicts. An exception is generated if conflicts are found.
        /// </summary>
        /// <param name="newMapping">The mapping to check for.</param>
        protected void CheckForMapping(Mapping newMapping)
        {
            // XMP-1 Mapping.
            if (newMapping is XMP1Mapping)
            {
                // Two XMP-1 mappings conflict only when registration number, key data and
                // modifiers all match, so the same key with different modifiers is allowed.
                XMP1Mapping newXmpMapping = (XMP1Mapping)newMapping;

                // Check for existing mappings.
                var errorList = mappings.OfType<XMP1Mapping>()
                                .Where(xm => xm.RegNumber == newXmpMapping.RegNumber && xm.KeyData == newXmpMapping.KeyData && xm.KeyModifiers == newXmpMapping.KeyModifiers)
                                .Select(xm => $"An XMP-1 mapping with registration (remote) number '{xm.RegNumber}' , key data '{xm.KeyData}'  and key modifiers '{xm.KeyModifiers}' already exists in the mapping set.");

                // The query is lazy, so Any and First each enumerate the list; only the first
                // conflict is reported.
                if (errorList.Any()) throw new Exception(errorList.First());
            }
            // Named signal decoder mapping.
            else if (newMapping is NamedSignalDecoderMapping)
            {
                // Named mappings conflict on remote name plus button; the action is not compared.
                NamedSignalDecoderMapping newNamedMapping = (NamedSignalDecoderMapping)newMapping;

                // Check for existing mappings.
                var errorList = mappings.OfType<NamedSignalDecoderMapping>()
                                .Where(m => m.RemoteName == newNamedMapping.RemoteName && m.RemoteButton == newNamedMapping.RemoteButton)
                                .Select(m => "An mapping for this remote already exists for the key '" + m.RemoteButton + "'.");

                if (errorList.Any()) throw new Exception(errorList.First());
            }
        }

        /// <summary>
        /// Add a new IR signal to mapping set.
        /// </summary>
        /// <param name="devName">The name of the device the signal is to be stored against.</param>
        /// <param name="sig">The signal to store, including the name to store it by.</param>
        public void AddSignal(string devName, IRPacket sig)
        {
            // A missing device is created on first use, so callers need not register devices
            // before adding signals.
            AVDevice dev = signalDB.GetAVDevice(devName);
            if (dev == null)
            {
                dev = new AVDevice(devName, AVDevice.AVDeviceType.ObvaRo3);
                dev.AddSignal(sig, false);
                signalDB.AddAVDevice(dev);
            }
            else
            {
                // Adding without a duplicate check means re-learning a button stores another
                // signal under the same name.
                dev.AddSignal(sig, false); // don't check for duplicates
            }

            // Adding a signal changes what a standard mapping resolves to, so the cached lookup
            // has to be cleared too.
            OnDataChanged();
        }

        /// <summary>
        /// Returns the signal used by the supplied mapping, or null if the
        /// device or signal is not present in the signal database.
        /// </summary>
        /// <returns></returns>
        public IRPacket GetMappedSignal(Mapping map)
        {
            AVDevice dev = signalDB.GetAVDevice(map.RemoteName);
            if (dev != null)
            {
                return dev.GetSignal(map.RemoteButton);
            }
            return null;
        }

        /// <summary>
        /// Add a new mapping at the end of the list; i.e. it is the last mapping to be applied.
        /// </summary>
        /// <param name="newMapping">The mapping to add.</param>
        public void AddMapping(Mapping newMapping)
        {
            // Throws before the list is touched, so a rejected mapping leaves the set and its
            // lookup unchanged.
            CheckForMapping(newMapping);
            mappings.Add(newMapping);
            OnDataChanged();
        }

        /// <summary>
        /// Remove a mapping from the mapping set.
        /// </summary>
        /// <param name="delMap">The mapping to remove.</param>
        public void RemoveMapping(Mapping delMap)
        {
            // Removing a mapping also deletes the learnt signal it used; the change is signalled
            // once both are gone.
            mappings.Remove(delMap);
            // remove the signal from the db if possible
            if (delMap.RemoteName != null && delMap.RemoteButton != null)
            {
                AVDevice dev = signalDB.GetAVDevice(delMap.RemoteName);
                if (dev != null)
                {
                    dev.RemoveSignal(delMap.RemoteButton);
                }
            }
            OnDataChanged();
        }

        /// <summary>
        /// Insert a mapping at given position in the list.
        /// </summary>
        /// <param name="position">The position to insert at, 0 = first.</param>
        /// <param name="newMap">THe mapping to insert.</param>
        public void InsertMapping(int position, Mapping newMap)
        {
            // Conflicts are checked as in AddMapping, and an out-of-range position throws from
            // List.Insert.
            CheckForMapping(newMap);
            mappings.Insert(position, newMap);
            OnDataChanged();
        }

        /// <summary>
        /// Replace the supplied mapping with the supplied new mapping. The new mapping is put 
        /// in the position of the existing mapping.
        /// </summary>
        /// <param name="oldMap">The existing mapping to replace.</param>
        /// <param name="newMap">The new mapping to insert.</param>
        public void ReplaceMapping(Mapping oldMap, Mapping newMap)
        {
            // Only a problem if the registration numbers or key data has changed.
            if (oldMap is XMP1Mapping && newMap is XMP1Mapping)
            {
                XMP1Mapping oldXmpMap = (XMP1Mapping)oldMap;
                XMP1Mapping newXmpMap = (XMP1Mapping)newMap;
                // A change of registration number, key data or modifiers is checked for conflicts.
                if (oldXmpMap.RegNumber != newXmpMap.RegNumber || oldXmpMap.KeyData != newXmpMap.KeyData || oldXmpMap.KeyModifiers != newXmpMap.KeyModifiers)
                {
                    // The old mapping is still in the list during this check, so replacing with an
                    // identical key conflicts with itself only if those fields differ.
                    CheckForMapping(newMap);
                }
            }

            // The index is taken before removal so the new mapping keeps the old one's place; if
            // oldMap is absent, pos is -1 and Insert throws.
            int pos = mappings.IndexOf(oldMap);
            mappings.Remove(oldMap);
            mappings.Insert(pos, newMap);
            OnDataChanged();
        }
        
        /// <summary>
        /// Looks thought the mappings to find one based upon the supplied key.
        /// If no mapping is found, returns null.
        /// </summary>
        /// <param name="sigKey">The supplied signal key.</param>
        /// <returns></returns>
        public Action GetMappingAction(SignalKey sigKey)
        {
            // Lazy create the lookup structure.
            if (actionLookup == null)
            {
                // Built once per change; Add throws on a duplicate key, so two mappings resolving
                // to the same signal make every lookup fail until one is removed.
                actionLookup = new Dictionary<SignalKey, Mapping>();
                foreach (Mapping mapping in mappings)
                {
                    SignalKey mapKey = null;
                    // XMP-1 mapping needs specific type for signal key.
                    if ((mapping is XMP1Mapping))
                    {
                        var xmpMapping = (XMP1Mapping)mapping;
                        mapKey = new XMP1SignalKey(xmpMapping.RegNumber, xmpMapping.KeyData, xmpMapping.KeyModifiers);
                    }
                    // Named signal
                    else if (mapping.RemoteName.Equals("GuestTek"))
                    {
                        mapKey = new NamedSignalKey(mapping.RemoteName, mapping.RemoteButton);
                    }     
                    // Standard signal
                    else
                    {
                        // A standard mapping whose device or signal is missing can match no
                        // signal and is left out; the key is the resolved device and signal
                        // objects, so the key type's equality decides matching.
                        AVDevice dev = signalDB.GetAVDevice(mapping.RemoteName);
                        IRPacket sig = dev?.GetSignal(mapping.RemoteButton);
                        if (sig == null) continue;
                        mapKey = new SignalKey(dev, sig);
                    }
                    // Create lookup
                    actionLookup.Add(mapKey, mapping);
                }
            }

            // Look up the action of the supplied sig key.
            if (actionLookup.ContainsKey(sigKey))
            {
                // Only the action is returned; the mapping itself stays internal.
                return actionLookup[sigKey].Action;
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// A copy of the mappings list.
        /// NOTE - setting the Mappings property does NOT trigger a DataChanged event.
        /// </summary>
        public Mapping[] Mappings
        {
            get
            {
                // A copy, so changing the returned array does not alter the set.
                return mappings.ToArray();
            }
            set
            {
                // Clears before checking for null, so assigning null empties the set; the cached
                // lookup is dropped with the old mappings.
                mappings.Clear();
                actionLookup = null;
                if (value != null)  // this is the default
                {
                    // Make sure the designated shifter signal is not added in case it has been stored
                    // as a valid mapping.
                    foreach (Mapping map in value.Where(t => !(t.Action is ShowShifterAction)))
                    {
                        mappings.Add(map);
                    }
                }
            }
        }

        /// <summary>
        /// THe name set by the user.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // The change event fires once the new name is stored; assigning the same value is
                // ignored, except when the current name is null.
                if (name != null && name.Equals(value)) return;
                name = value;

                OnDataChanged();
            }
        }

        /// <summary>
        /// The type of object/being controlled.
        /// </summary>
        public string Application
        {
            get { return application; }
            set
            {
                // Same rule as Name: handlers run once the new value is stored.
                if (application != null && application.Equals(value)) return;
                application = value;

                OnDataChanged();
            }
        }

    }

    /// <summary>
    /// An exception class for when attempting to add 
    /// a RemoteMapping to a MappingSet containing an identical one.
    /// </summary>
    public class MappingSetExistsException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public MappingSetExistsException() : base() {}
    }
}
