/*
 * Gives an ActionTimePeriodCollection a one-line count in the property grid, while
 * ExpandableObjectConverter keeps it expandable. Other values and target types go to the base
 * converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ObvaRo.PriroRa.Mappings.Actions.VariableTime {
    public class ActionTimePeriodCollectionConverter : ExpandableObjectConverter {

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType) {
            if (destType == typeof(string) && value is ActionTimePeriodCollection) {
                int numActions = ((ActionTimePeriodCollection)value).Count;
                // Zero and any count above one take the plural, so an empty collection shows "0
                // Actions".
                if (numActions != 1)
                    return String.Format("{0} Actions", numActions);
                return "1 Action";
            } else {
                return base.ConvertTo(context, culture, value, destType);
            }
        }
    }
}
