/*
 * Holds the mapping sets keyed by name and the macros keyed by their upper-cased name, together
 * with an AV device database, and saves all of them as one XML document. Edits made here are
 * raised as this object's DataChanged event. DataChanged events from sets added through
 * AddMappingSet are raised as that same event. Renaming or deleting a macro checks the
 * MacroOutputAction of each mapping, so that no mapping is left naming a macro that is gone. Save
 * serializes the public properties, and Load rebuilds both lookups through the property setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ObvaRo.AVDeviceMngmt;
using ObvaRo.Macro;
using ObvaRo.PriroRa.Mappings.Actions;

namespace ObvaRo.PriroRa.Mappings
{
	public class AllMappingSets
	{
        /// <summary>
        /// Raised after adding, deleting or renaming a set, on macro changes, on property
        /// replacement, and when a contained set reports a change.
        /// </summary>
        public event EventHandler DataChanged;

		protected String defaultMappingSet;
	    protected AVDeviceDB deviceDB;
        /// <summary>
        /// Not written to XML itself; the MappingSets array property carries the sets in and out.
        /// </summary>
        [XmlIgnore]
        protected Dictionary<String, MappingSet> mappingSets = new Dictionary<string, MappingSet>();
        /// <summary>
        /// Keys are macro names in upper case, so adding, finding and removing a macro all ignore
        /// letter case.
        /// </summary>
        protected Hashtable macroList = new Hashtable();
		
		public AllMappingSets()
		{
		}
 
		public void OnDataChanged()
		{
			if ( DataChanged == null )
				return;
            EventArgs e = new EventArgs();
            this.DataChanged( this, e );
		}

        public AVDeviceDB AVDeviceDB
        {
            // Created on first read, so the getter does not return null; assigning null makes the
            // next read create a new database.
            get { return deviceDB ?? ( deviceDB = new AVDeviceDB() ); }
            set { deviceDB = value; }
        }

        public void AddMappingSet( MappingSet newMS )
        {
            // Names must be unique; a duplicate throws before the set is stored or subscribed to.
            if ( mappingSets.ContainsKey( newMS.Name ) )
				throw new MappingSetExistsException();
            mappingSets.Add( newMS.Name, newMS );
            newMS.DataChanged += new EventHandler(mappingSet_DataChanged);
            this.OnDataChanged();
        }        

        public void DeleteMappingSet( String msName )
		{
            MappingSet ms;
            // An unknown name is not an error: nothing is removed or detached, but DataChanged is
            // still raised.
            mappingSets.TryGetValue( msName, out ms );
            mappingSets.Remove( msName );
            if ( ms != null )
                ms.DataChanged -= new EventHandler( mappingSet_DataChanged );
			this.OnDataChanged();
		}

		public MappingSet GetMappingSet( string msName )
		{
            // Throws KeyNotFoundException for an unknown name, whereas DeleteMappingSet and
            // ChangeName accept one.
            return mappingSets[msName];
		}

	    public Boolean ContainsName( String name )
	    {		    
		    return mappingSets.Keys.Contains( name );
	    }

	    /// <summary>
	    /// The old key is removed before the new name is assigned, because the dictionary key has
	    /// to match Name. A new name that is already taken raises MappingSetExistsException before
	    /// anything changes.
	    /// </summary>
	    public void ChangeName( String oldName, String newName )
	    {
            MappingSet ms;
            mappingSets.TryGetValue( oldName, out ms );
		    // An unknown old name leaves everything unchanged and raises no event.
		    if ( ms == null )
			    return;
            // Renaming to the same name passes this check, and the set is then removed and added
            // back under the same key.
            if ( newName != oldName && mappingSets.ContainsKey( newName ) )
                throw new MappingSetExistsException();
            mappingSets.Remove( oldName );
            ms.Name = newName;
            // Going through AddMappingSet raises DataChanged for the rename.
            AddMappingSet( ms );
	    }

        public MappingSet[] MappingSets
        {
            get
            {
                // Returns a new array, so changing the array does not change the collection,
                // although the sets in it are the stored objects.
                MappingSet[] list = new MappingSet[mappingSets.Count];
                mappingSets.Values.CopyTo( list, 0 );
                return list;
            }
            set
            {
                // Replaces the whole dictionary and adds each set through AddMappingSet. A
                // duplicate name throws partway, leaving the sets added before it. DataChanged
                // fires once per set and once more at the end.
                this.mappingSets = new Dictionary<String, MappingSet>();
			    if ( value != null )
			    {
				    foreach ( MappingSet ms in value )
 				        AddMappingSet( ms );
			    }
			    this.OnDataChanged();
            }
        }

        public String DefaultMappingSet
        {
			get
			{
				return this.defaultMappingSet;
			}
			set
			{
				// Raised after the field is assigned, so handlers read the new default.
				bool changed = value != null && !value.Equals( this.defaultMappingSet );
				this.defaultMappingSet = value;
				// Assigning null or the current name stores the value but raises no event.
				if ( changed )
					this.OnDataChanged();
			}
        }

        public Macro.Macro[] Macros
		{
			get
			{
                Macro.Macro[] list = new Macro.Macro[macroList.Count];
				macroList.Values.CopyTo(list, 0);
				return list;
			}
			set
			{
				// Two macros whose names differ only in case make Hashtable.Add throw, leaving the
				// table partly filled.
				macroList.Clear();
                foreach ( Macro.Macro m in value )
					macroList.Add(m.Name.ToUpper(), m);
				this.OnDataChanged();
			}
		}

		/// <summary>
		/// Add a new macro
		/// </summary>
		/// <param name="newMacro"></param>
        public void AddMacro( Macro.Macro newMacro )
		{
			// "Vol" and "VOL" collide here because both map to the key "VOL".
			if (macroList.ContainsKey(newMacro.Name.ToUpper()))
				throw new Exception( "A macro with the name " + newMacro.Name + " already exists." );
			macroList.Add(newMacro.Name.ToUpper(), newMacro );
			this.OnDataChanged();
		}

        public Macro.Macro GetMacro( string name )
		{
			// A Hashtable indexer returns null for a missing key, so an unknown name yields null
			// rather than an exception.
			return ( (Macro.Macro) macroList[name.ToUpper()] );
		}

		/// <summary>
		/// Success or failure depending on whether the macro is used in
		/// mappings or not.
		/// </summary>
		/// <param name="oldMacro"></param>
        public void RemoveMacro( Macro.Macro oldMacro )
		{
            // The match ignores case, as the macroList keys do.
            if ( this.MappingSets.Select( t => t.Mappings ).Any( m => ( from  t in m where t.Action is MacroOutputAction select (MacroOutputAction) t.Action ).Any( t => t.MacroName.ToUpper().Equals( oldMacro.Name.ToUpper() ) ) ) )
				throw new Exception( "Macro: " + oldMacro.Name + " is used in a mapping set, so cannot be deleted." );
			// Reached only when no mapping in any set names this macro.
			String key = oldMacro.Name.ToUpper();
			macroList.Remove(key);
			this.OnDataChanged();
		}

        public void UpdateMacroRef(string oldName, string newName)
        {
            // Renaming a macro by changing only its case throws here, because the upper-cased new
            // key already holds this same macro.
            if (macroList[newName.ToUpper()] != null)
                throw new Exception("Cannot rename macro to " + newName + " as the name already exists.");
            Macro.Macro macro = (Macro.Macro)macroList[oldName.ToUpper()];
            // The key is moved before Name changes, so the table stays keyed by the macro's
            // current name.
            macroList.Remove(oldName.ToUpper());
            macroList.Add(newName.ToUpper(), macro);
            macro.Name = newName;
            foreach (MappingSet mSet in MappingSets)
            {
                Mapping[] maps = mSet.Mappings;
                for (int index = 0; index < maps.Length; index++)
                {
                    if (maps[index].Action is MacroOutputAction)
                    {
                        MacroOutputAction hAction = (MacroOutputAction)maps[index].Action;
                        // References are matched ignoring case, as the macroList keys are.
                        if (hAction.MacroName.ToUpper().Equals(oldName.ToUpper()))
                            hAction.MacroName = newName;
                    }
                }
            }
            this.OnDataChanged();
        }
        
        /// <summary>
        /// Keeps all mapping sets, the signal database in each and the macros in one XML file.
        /// </summary>
        public void Save( String fileName )
        {
            // StreamWriter replaces any existing file, and the using block closes it even if
            // serialization throws.
            using ( var writer = new System.IO.StreamWriter( fileName ) )
                new XmlSerializer( typeof( AllMappingSets ) ).Serialize( writer, this );
        }

        public static AllMappingSets Load( String fileName )
        {
            // XmlSerializer assigns the array properties through their setters, so every loaded
            // set is subscribed again and every macro is keyed by its upper-cased name.
            using ( var reader = new System.IO.StreamReader( fileName ) )
                return (AllMappingSets) new XmlSerializer( typeof( AllMappingSets ) ).Deserialize( reader );
        }

        /// <summary>
        /// Passes a contained set's change on as this object's own DataChanged.
        /// </summary>
        private void mappingSet_DataChanged( object sender, EventArgs e )
        {
            this.OnDataChanged();
        }
	}
}
