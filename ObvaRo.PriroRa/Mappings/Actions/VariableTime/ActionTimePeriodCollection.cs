/*
 * Holds an ordered list of ActionTimePeriod entries and raises RefreshPropertyGrid after each
 * insert, removal, replacement or clear. For a property grid it describes itself through
 * ICustomTypeDescriptor, exposing one ActionTimePeriodCollectionPropertyDescriptor per position in
 * place of ordinary properties. It also deep-clones its entries and compares two collections entry
 * by entry in order.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ObvaRo.PriroRa.Mappings.Actions.VariableTime
{
    public class ActionTimePeriodCollection : Collection<ActionTimePeriod>, System.ComponentModel.ICustomTypeDescriptor, ICloneable
    {
        public event EventHandler RefreshPropertyGrid;

        /// <summary>
        /// Clears the fired flag on every period so that each one-shot period can run its action
        /// once again.
        /// </summary>
        public void ResetOneShot()
        {
            foreach (ActionTimePeriod actionTimePeriod in Items)
                actionTimePeriod.ResetOneShot();
        }

        /// <summary>
        /// Do the <see cref="RefreshPropertyGrid"/> notifier if necessary.
        /// </summary>
        protected void NotifyRefreshPropertyGrid()
        {
            if(RefreshPropertyGrid != null) RefreshPropertyGrid(this, new EventArgs());
        }


        #region Collection
        /// <summary>
        /// Each Collection override calls the base first and notifies afterwards, so handlers
        /// already see the changed contents; Add, Insert, Remove, the indexer setter and Clear all
        /// pass through these four methods.
        /// </summary>
        protected override void InsertItem(int index, ActionTimePeriod item)
        {
            base.InsertItem(index, item);
            NotifyRefreshPropertyGrid();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            NotifyRefreshPropertyGrid();
        }

        protected override void SetItem(int index, ActionTimePeriod item)
        {
            base.SetItem(index, item);
            NotifyRefreshPropertyGrid();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            NotifyRefreshPropertyGrid();
        }

        #endregion


        #region ICustomTypeDescriptor

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// The attribute filter is ignored, so the result is the same per-index set as the
        /// parameterless overload.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();
        }

        /// <summary>
        /// Rebuilt on every call, so it always matches the current count; with three periods it
        /// yields descriptors for indexes 0, 1 and 2, each given this collection and its position.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            var properties = new PropertyDescriptorCollection(null);

            int index = 0;
            foreach (ActionTimePeriod item in this)
            {
                properties.Add(new ActionTimePeriodCollectionPropertyDescriptor(this, index++));
            }

            return properties;
        }

        /// <summary>
        /// Every descriptor is owned by the collection itself, since each one refers to an entry by
        /// index rather than to a separate object.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Order matters: the counts must match and the periods must be equal pairwise at the same
        /// index, so [A, B] and [B, A] are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            ActionTimePeriodCollection other = obj as ActionTimePeriodCollection;
            if (other == null) return false;

            if (Count != other.Count)
                return false;

            for (int i = 0; i < Count; i++)
                if (!this[i].Equals(other[i])) return false;

            return true;
        }

        public object Clone()
        {
            // The copy is a new instance, so handlers subscribed to RefreshPropertyGrid on this
            // collection are not carried over; each period is cloned through
            // ActionTimePeriod.Clone.
            var atpc = new ActionTimePeriodCollection();
            foreach (ActionTimePeriod atp in this)
            {
                atpc.Add((ActionTimePeriod)atp.Clone());
            }
            return atpc;
        }

        public static bool operator ==(ActionTimePeriodCollection a, ActionTimePeriodCollection b)
        {
            // The reference check returns true when both are null, and the following line returns
            // false when only one of them is.
            if (ReferenceEquals(a, b)) return true;
            if (((object)a == null) || ((object)b == null)) return false;
            return a.Equals(b);
        }

        public static bool operator !=(ActionTimePeriodCollection a, ActionTimePeriodCollection b)
        {
            return !(a == b);
        }

        #endregion
    }
}
