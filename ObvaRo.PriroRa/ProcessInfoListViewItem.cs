/*
 * A list-view row that keeps a title and an executable name in fields and copies them into subitem
 * columns indexed by the Columns enum.
 */
using System;

using System.Windows.Forms;

namespace ObvaRo.PriroRa {
    public class ProcessInfoListViewItem : ListViewItem {
        protected string title;
        protected string exe;

        public ProcessInfoListViewItem(String initTitle, String initExe) {
            title = initTitle;
            exe   = initExe;
            // Adds one empty subitem per Columns value, so SetGUI can assign by enum ordinal
            // without going out of range.
            for(int n = 0; n < Enum.GetValues(typeof(Columns)).Length; n ++)
                SubItems.Add("");       // fill in empty list items as columns
            SetGUI();
        }

        protected void SetGUI() {
            SubItems[(int)Columns.TITLE].Text       = title;
            SubItems[(int)Columns.EXE_FILENAME].Text = exe;
        }

        public String Title {
            get { return title; }
        }

        public String Exe {
            get { return exe; }
        }

        public enum Columns {
            TITLE, EXE_FILENAME
        }
    }
}
