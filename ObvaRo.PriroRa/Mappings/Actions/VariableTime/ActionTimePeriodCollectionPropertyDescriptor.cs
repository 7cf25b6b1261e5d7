/*
 * Exposes one item of an ActionTimePeriodCollection as a read-only grid row, with one descriptor
 * per index. The descriptor keeps only the collection and the index, and it reads the item live on
 * each call. After items are removed or reordered, a row therefore shows whatever now sits at its
 * index. SetValue and ResetValue are empty.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObvaRo.PriroRa.Mappings.Actions.VariableTime {
    public class ActionTimePeriodCollectionPropertyDescriptor : PropertyDescriptor {
        private readonly ActionTimePeriodCollection collection;
        private int index = -1;

        public ActionTimePeriodCollectionPropertyDescriptor(ActionTimePeriodCollection collection, int index)
            : base(String.Concat("#", index.ToString()), null) {
            this.collection = collection;
            this.index = index;
        }

        public override string DisplayName {
            get {
                return "Action " + index;
            }
        }

        public override string Description {
            get {
                if (index >= collection.Count) return base.Description;
                ActionTimePeriod a = collection[index];
                // For example, StartTime 0 and EndTime 500 read "from 0ms to 500ms", followed by
                // the action's ToString text.
                return String.Format("If the button press is from {0}ms to {1}ms, then the action {2} will take place.", a.StartTime, a.EndTime, a.Action);
            }
        }

        public override bool CanResetValue(object component) {
            return true;
        }

        public override Type ComponentType {
            get {
                return this.collection.GetType();
            }
        }

        public override object GetValue(object component) {
            // Returns null once the index is past the end, e.g. after items are removed.
            // Description and PropertyType then fall back to the base text and the item type.
            if (index >= collection.Count) return null;
            return collection[index];
        }

        public override bool IsReadOnly {
            get { return true; }
        }

        public override Type PropertyType {
            get {
                return index < collection.Count ? collection[index].GetType() : typeof(ActionTimePeriod);
            }
        }

        public override void ResetValue(object component) {
        }

        public override void SetValue(object component, object value) {
        }

        public override bool ShouldSerializeValue(object component) {
            return true;
        }
    }
}
