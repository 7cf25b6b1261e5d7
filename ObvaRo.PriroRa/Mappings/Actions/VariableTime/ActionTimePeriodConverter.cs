/*
 * Shows an ActionTimePeriod in the property grid as its own ToString text and keeps it expandable.
 * Every other conversion goes to the base converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ObvaRo.PriroRa.Mappings.Actions.VariableTime {
    public class ActionTimePeriodConverter : ExpandableObjectConverter {

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType) {
            if (destType == typeof(string) && value is ActionTimePeriod) {
                return value.ToString();
            } else {
                return base.ConvertTo(context, culture, value, destType);
            }
        }
    }
}
