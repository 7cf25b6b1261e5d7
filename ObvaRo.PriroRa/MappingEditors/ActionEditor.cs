using System;
using System.Linq;
using System.Windows.Forms;
using ObvaRo.PriroRa.Mappings.Actions.VariableTime;
using Action = ObvaRo.PriroRa.Mappings.Actions.Action;

namespace ObvaRo.PriroRa.MappingEditors
{
    /// <summary>
    /// Edits an action: its kind is chosen from the list, its settings in the property grid.
    /// </summary>
    public class ActionEditor : Form
    {
        private readonly ComboBox kindComboBox = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Fill };
        private Action action;

        public ActionEditor(Action action)
        {
            Text = "Action";
            ClientSize = new System.Drawing.Size(360, 420);
            var okButton = new Button { Text = "OK", Dock = DockStyle.Bottom };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            okButton.Click += OkButtonClick;
            // The Fill grid is added first so that docking gives it only the space left by the Top
            // list and the Bottom buttons.
            Controls.Add(propertyGrid);
            Controls.Add(kindComboBox);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            // Cancel closes through its own DialogResult, while OK closes only when OkButtonClick
            // sets DialogResult.
            CancelButton = cancelButton;

            // Kinds without a display name can't be made here.
            foreach (var type in Action.GetActionTypes().Where(t => !t.IsAbstract && Action.DisplayName(t) != null))
                kindComboBox.Items.Add(Action.DisplayName(type));
            // The action is set before the list selection, and the handler is attached only
            // afterwards, so showing the current kind does not replace the passed action with a
            // new one.
            SetAction(action);
            // With a null action no kind is selected, and the grid stays empty until one is
            // picked.
            if (action != null)
                kindComboBox.SelectedItem = Action.DisplayName(action);
            kindComboBox.SelectedIndexChanged += KindChanged;
        }

        public Action EditedAction
        {
            get { return action; }
        }

        private void SetAction(Action newAction)
        {
            // The old action is unhooked so that a replaced action can no longer refresh this
            // grid.
            if (action != null)
                action.RefreshPropertyGrid -= RefreshGrid;
            action = newAction;
            if (action != null)
            {
                action.AutoUpdateDelay = true;
                action.RefreshPropertyGrid += RefreshGrid;
            }
            propertyGrid.SelectedObject = action;
        }

        private void KindChanged(object sender, EventArgs e)
        {
            // If two kinds share a display name, the first matching type wins.
            var type = Action.GetActionTypes().First(t => Action.DisplayName(t) == (string)kindComboBox.SelectedItem);
            // Reselecting the current kind keeps its settings instead of resetting them.
            if (action != null && action.GetType() == type)
                return;
            // Each kind offered in the list needs a public parameterless constructor.
            var newAction = (Action)Activator.CreateInstance(type);
            newAction.PostActionDelay = PriroRaForm.Instance.Options.PostActionDelay;
            SetAction(newAction);
        }

        private void RefreshGrid(object sender, EventArgs e)
        {
            propertyGrid.Refresh();
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            try
            {
                // If CheckData throws, DialogResult stays unset and the dialog remains open for
                // correction.
                if (action is VariableTimeAction)
                    VariableTimeAction.CheckData((VariableTimeAction)action);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Action Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }
    }
}
