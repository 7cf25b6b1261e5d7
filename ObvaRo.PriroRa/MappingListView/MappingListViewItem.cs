/*
 * Shows one Mapping as a row of a WinForms list view. The constructor adds one empty subitem for
 * each Columns value, and SetGui then fills them from the mapping and its action.
 */
using System;
using System.Windows.Forms;
using ObvaRo.PriroRa.Mappings;
using ObvaRo.PriroRa.Mappings.Actions;

namespace ObvaRo.PriroRa.MappingListView
{
	public class MappingListViewItem : ListViewItem
	{
        /// <summary>
        /// The integer value of each member is the SubItems index that SetGui writes that column's
        /// text to, so reordering members moves the text between subitems.
        /// </summary>
        public enum Columns
        {
            REMOTE,
            BUTTON,
            ACTION_TYPE,
            ACTION,
            MODIFIER,
            DELAY
		}

		protected Mapping mapping;

		public MappingListViewItem( Mapping mapping )
		{
			this.mapping = mapping;
            for (int i=0; i<Enum.GetValues(typeof(Columns)).Length; i++)
                SubItems.Add( "" );
			SetGui();
		}

		public Mapping Mapping
		{
			get { return mapping; }
		}

		protected virtual void SetGui()
		{
            this.SubItems[(int) Columns.REMOTE].Text = mapping.RemoteName;
            this.SubItems[(int) Columns.BUTTON].Text = mapping.RemoteButton;
			// Without an action, only the remote and button texts are set and the other subitems
			// stay empty.
			if (mapping.Action == null)
				return;

            String actionTypeName = Mappings.Actions.Action.DisplayName(mapping.Action);
            this.SubItems[(int)Columns.ACTION_TYPE].Text = actionTypeName != null ? actionTypeName : "Unknown";
            this.SubItems[(int) Columns.ACTION].Text = mapping.Action.GetActionText();
            this.SubItems[(int)Columns.MODIFIER].Text = mapping.Action.GetModifierText();
            // Example: a delay of 200 with auto repeat on shows as "200 ms (auto repeat)".
            String outputDelay = mapping.Action.PostActionDelay + " ms";
            if (mapping.Action.AutoRepeatAction)
                outputDelay += " (auto repeat)";
            this.SubItems[(int)Columns.DELAY].Text = outputDelay;
		}
	}
}
