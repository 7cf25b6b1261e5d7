using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ObvaRo.PriroRa.Mappings.Actions.VariableTime;
using ObvaRo.PriroRa.MappingEditors;

namespace ObvaRo.PriroRa.Mappings.Actions
{
    /// <summary>
    /// Opens the action editor as a modal dialog from a property grid for properties of type
    /// Action.
    /// </summary>
    internal class MappingActionEditor : UITypeEditor
    {
        /// <summary>
        /// Specify that we'll want a modal pop-up to customize the proerties.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // All this really does is ensure the user can set this type of action.
            if ((context.Instance is Action || context.Instance is ActionTimePeriod))
            {
                return UITypeEditorEditStyle.Modal;
            }

            return UITypeEditorEditStyle.None;
        }

        /// <summary>
        /// Display pop-up editor for ActionEditor.
        /// Create a mapping to display editor for.
        /// If we already have an action, display that. Otherwise display
        /// one of the default mappings.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value"></param>
        /// <returns>Edited value or old one if unchanged.</returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Get the windows forms editor service from provider.
            if (!(provider.GetService(typeof (IWindowsFormsEditorService)) is IWindowsFormsEditorService editorService))
            {
                // Without the editor service no dialog can be shown, so the value is returned
                // unchanged.
                return value;
            }

            if ((context.Instance is Action || context.Instance is ActionTimePeriod))
            {
                // A non-Action value reaches the form as null.
                using (ActionEditor form = new ActionEditor(value as Action))
                {
                    if (editorService.ShowDialog(form) != DialogResult.OK)
                    {
                        // Cancelling keeps the original value, so the property grid sees no
                        // change.
                        return value;
                    }
                    return form.EditedAction;
                }
            }
            // If we got here, we didn't get displayed for an Action or ActionTimePeriod.
            return value;
        }
    }
}
