/*
 * Edits an OptionValues object in a modal form. The constructor copies each option into a control
 * and records the three ObvaRo timing values, and OkButtonClick writes the controls back into that
 * same object. The three timing text boxes are parsed when focus leaves them and again on OK; a
 * parse failure restores the last accepted text and clears DialogResult so the form stays open.
 * Those boxes start disabled and become editable only through SetRRParamsCheckBox, which is
 * enabled only when a LocationInfo is passed in. The default mapping set is read from and written
 * to PriroRaForm.Instance.AllMappingSets, not the options object.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Windows.Forms;
using ObvaRo.PriroRa.Mappings;
using ObvaRo.Macro;

namespace ObvaRo.PriroRa.Options
{
    /// <summary>
    /// Program options editor
    /// </summary>
    public class OptionsDialog : Form
    {
        /// <summary>
        /// Stays at the enum's default value when no LocationInfo is given;
        /// SetRRParamsCheckBoxCheckedChanged uses it to decide whether the max-lengths box may be
        /// enabled.
        /// </summary>
        LocationInfo.ObvaRoType rrType;
        /// <summary>
        /// Last value that parsed for each timing box; a failed parse puts it back into the box as
        /// text.
        /// </summary>
        protected double minPauseValSave;
        protected double lengthDeltaValSave;
        protected int maxLengthsValSave;

        protected OptionValues options;
        private Button cancelButton;
        private Button okButton;
        private Label label1;
        private CheckBox enableStartupCheckBox;
        private GroupBox generalGroupBox;
        private GroupBox mouseControlGroupBox;
        private Label label2;
        private NumericUpDown mouseAccelUpDown;
        private GroupBox keyPressGroupBox;
        private NumericUpDown keyPressDelayUpDown;
        private NumericUpDown postActionDelayUpDown;
        private Label label3;
        private NumericUpDown mouseMaxSpeedUpDown;
        private CheckBox hideOnMinCheckBox;
        private ComboBox defaultMapSetComboBox;
        private Label label4;
        private GroupBox rrConfigGroupBox;
        private CheckBox rrDefaultCheckBox;
        private TextBox mplTextBox;
        private Label label5;
        private GroupBox macroGroupBox;
        private RadioButton interleaveRadioButton;
        private RadioButton seqRadioButton;
        private GroupBox groupBox1;
        private CheckBox irNetboxSearchCheckBox;
        private TextBox lmdTextBox;
        private Label label6;
        private Label label7;
        private TextBox mnlTextBox;
        public CheckBox SetRRParamsCheckBox;
        private readonly System.ComponentModel.Container components = null;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="initOptions">The program options to edit</param>
        /// <param name="defaultLocInfo">If not null, then offer the ObvaRo device settings as editable</param>
        public OptionsDialog(OptionValues initOptions, LocationInfo defaultLocInfo)
        {
            // Must run first, because every control assigned below is created here.
            InitializeComponent();

            options = initOptions;

            if (defaultLocInfo != null)
                rrType = defaultLocInfo.RRType;
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside its range, which is 0
            // to 10000 for these controls, so a stored value such as 20000 fails here.
            postActionDelayUpDown.Value = options.PostActionDelay;
            enableStartupCheckBox.Checked = options.EnableIROnStartup;
            hideOnMinCheckBox.Checked = options.HideOnMinimize;
            mouseAccelUpDown.Value = options.MouseAccelerationFactor;
            mouseMaxSpeedUpDown.Value = options.MouseMaxSpeed;
            rrDefaultCheckBox.Checked = options.SetRRParams;
            // The fixed formats round the shown text; OK reads the text back only when it was
            // changed, so an untouched 0.1234 stays 0.1234.
            mplTextBox.Text = options.RRMinPauseValue.ToString("F2");
            lmdTextBox.Text = options.RRLengthDeltaValue.ToString("F3");
            mnlTextBox.Text = options.RRMaxLengthsValue.ToString();
            // The timing boxes can be enabled only from this checkbox's CheckedChanged, so without
            // location info they remain read-only.
            SetRRParamsCheckBox.Enabled = (defaultLocInfo != null);
            irNetboxSearchCheckBox.Checked = options.DoIrNetBoxSearch;

            minPauseValSave = options.RRMinPauseValue;
            lengthDeltaValSave = options.RRLengthDeltaValue;
            maxLengthsValSave = options.RRMaxLengthsValue;
            
            // Set up list of mapping sets
            var mapSets = PriroRaForm.Instance.AllMappingSets;
            // The empty first entry lets no default be chosen; on OK it is stored as "".
            defaultMapSetComboBox.Items.Add("");
            if (null != mapSets)
            {
                foreach (var mapSet in mapSets.MappingSets) defaultMapSetComboBox.Items.Add(mapSet.Name);
                if (null != mapSets.DefaultMappingSet) defaultMapSetComboBox.SelectedItem = mapSets.DefaultMappingSet;
            }

            // Output Queue
            if (options.MacroOrdering == MacroQueue.MacroOrdering.Sequential)
                seqRadioButton.Checked = true;      else
                interleaveRadioButton.Checked = true;
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the components container is freed here; the base class disposes the child
            // controls.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsDialog));
            this.generalGroupBox = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.defaultMapSetComboBox = new System.Windows.Forms.ComboBox();
            this.hideOnMinCheckBox = new System.Windows.Forms.CheckBox();
            this.enableStartupCheckBox = new System.Windows.Forms.CheckBox();
            this.postActionDelayUpDown = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.keyPressDelayUpDown = new System.Windows.Forms.NumericUpDown();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.mouseControlGroupBox = new System.Windows.Forms.GroupBox();
            this.mouseMaxSpeedUpDown = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.mouseAccelUpDown = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.keyPressGroupBox = new System.Windows.Forms.GroupBox();
            this.rrConfigGroupBox = new System.Windows.Forms.GroupBox();
            this.SetRRParamsCheckBox = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.mnlTextBox = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.lmdTextBox = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.mplTextBox = new System.Windows.Forms.TextBox();
            this.rrDefaultCheckBox = new System.Windows.Forms.CheckBox();
            this.macroGroupBox = new System.Windows.Forms.GroupBox();
            this.seqRadioButton = new System.Windows.Forms.RadioButton();
            this.interleaveRadioButton = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.irNetboxSearchCheckBox = new System.Windows.Forms.CheckBox();
            this.generalGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.postActionDelayUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.keyPressDelayUpDown)).BeginInit();
            this.mouseControlGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mouseMaxSpeedUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mouseAccelUpDown)).BeginInit();
            this.rrConfigGroupBox.SuspendLayout();
            this.macroGroupBox.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // generalGroupBox
            // 
            this.generalGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.generalGroupBox.Controls.Add(this.label4);
            this.generalGroupBox.Controls.Add(this.defaultMapSetComboBox);
            this.generalGroupBox.Controls.Add(this.hideOnMinCheckBox);
            this.generalGroupBox.Controls.Add(this.enableStartupCheckBox);
            this.generalGroupBox.Controls.Add(this.postActionDelayUpDown);
            this.generalGroupBox.Controls.Add(this.label1);
            this.generalGroupBox.Location = new System.Drawing.Point(8, 8);
            this.generalGroupBox.Name = "generalGroupBox";
            this.generalGroupBox.Size = new System.Drawing.Size(394, 136);
            this.generalGroupBox.TabIndex = 0;
            this.generalGroupBox.TabStop = false;
            this.generalGroupBox.Text = "General Options";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(48, 103);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(160, 23);
            this.label4.TabIndex = 8;
            this.label4.Text = "Default mapping set:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // defaultMapSetComboBox
            // 
            this.defaultMapSetComboBox.Location = new System.Drawing.Point(216, 104);
            this.defaultMapSetComboBox.Name = "defaultMapSetComboBox";
            this.defaultMapSetComboBox.Size = new System.Drawing.Size(168, 21);
            this.defaultMapSetComboBox.TabIndex = 4;
            // 
            // hideOnMinCheckBox
            // 
            this.hideOnMinCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.hideOnMinCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.hideOnMinCheckBox.Location = new System.Drawing.Point(56, 72);
            this.hideOnMinCheckBox.Name = "hideOnMinCheckBox";
            this.hideOnMinCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.hideOnMinCheckBox.Size = new System.Drawing.Size(176, 24);
            this.hideOnMinCheckBox.TabIndex = 3;
            this.hideOnMinCheckBox.Text = "Hide window when minimized:";
            // 
            // enableStartupCheckBox
            // 
            this.enableStartupCheckBox.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.enableStartupCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.enableStartupCheckBox.Location = new System.Drawing.Point(72, 48);
            this.enableStartupCheckBox.Name = "enableStartupCheckBox";
            this.enableStartupCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.enableStartupCheckBox.Size = new System.Drawing.Size(160, 24);
            this.enableStartupCheckBox.TabIndex = 2;
            this.enableStartupCheckBox.Text = "Enable IR input on startup:";
            // 
            // postActionDelayUpDown
            // 
            this.postActionDelayUpDown.Location = new System.Drawing.Point(218, 16);
            this.postActionDelayUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.postActionDelayUpDown.Name = "postActionDelayUpDown";
            this.postActionDelayUpDown.Size = new System.Drawing.Size(78, 20);
            this.postActionDelayUpDown.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(208, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Default delay following input signal (ms):";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // keyPressDelayUpDown
            // 
            this.keyPressDelayUpDown.Location = new System.Drawing.Point(216, 24);
            this.keyPressDelayUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.keyPressDelayUpDown.Name = "keyPressDelayUpDown";
            this.keyPressDelayUpDown.Size = new System.Drawing.Size(78, 20);
            this.keyPressDelayUpDown.TabIndex = 2;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(322, 607);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 12;
            this.cancelButton.Text = "Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(234, 607);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 11;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // mouseControlGroupBox
            // 
            this.mouseControlGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mouseControlGroupBox.Controls.Add(this.mouseMaxSpeedUpDown);
            this.mouseControlGroupBox.Controls.Add(this.label3);
            this.mouseControlGroupBox.Controls.Add(this.mouseAccelUpDown);
            this.mouseControlGroupBox.Controls.Add(this.label2);
            this.mouseControlGroupBox.Location = new System.Drawing.Point(8, 150);
            this.mouseControlGroupBox.Name = "mouseControlGroupBox";
            this.mouseControlGroupBox.Size = new System.Drawing.Size(394, 88);
            this.mouseControlGroupBox.TabIndex = 3;
            this.mouseControlGroupBox.TabStop = false;
            this.mouseControlGroupBox.Text = "Mouse Control";
            // 
            // mouseMaxSpeedUpDown
            // 
            this.mouseMaxSpeedUpDown.Location = new System.Drawing.Point(216, 57);
            this.mouseMaxSpeedUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.mouseMaxSpeedUpDown.Name = "mouseMaxSpeedUpDown";
            this.mouseMaxSpeedUpDown.Size = new System.Drawing.Size(80, 20);
            this.mouseMaxSpeedUpDown.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(32, 56);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(176, 23);
            this.label3.TabIndex = 4;
            this.label3.Text = "Max mouse speed (pixels/signal):";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // mouseAccelUpDown
            // 
            this.mouseAccelUpDown.Location = new System.Drawing.Point(216, 24);
            this.mouseAccelUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.mouseAccelUpDown.Name = "mouseAccelUpDown";
            this.mouseAccelUpDown.Size = new System.Drawing.Size(80, 20);
            this.mouseAccelUpDown.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(32, 23);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(176, 23);
            this.label2.TabIndex = 2;
            this.label2.Text = "Mouse acceleration factor (%):";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // keyPressGroupBox
            // 
            this.keyPressGroupBox.Location = new System.Drawing.Point(8, 104);
            this.keyPressGroupBox.Name = "keyPressGroupBox";
            this.keyPressGroupBox.Size = new System.Drawing.Size(352, 56);
            this.keyPressGroupBox.TabIndex = 4;
            this.keyPressGroupBox.TabStop = false;
            this.keyPressGroupBox.Text = "Key Press Control";
            // 
            // rrConfigGroupBox
            // 
            this.rrConfigGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rrConfigGroupBox.Controls.Add(this.SetRRParamsCheckBox);
            this.rrConfigGroupBox.Controls.Add(this.label7);
            this.rrConfigGroupBox.Controls.Add(this.mnlTextBox);
            this.rrConfigGroupBox.Controls.Add(this.label6);
            this.rrConfigGroupBox.Controls.Add(this.lmdTextBox);
            this.rrConfigGroupBox.Controls.Add(this.label5);
            this.rrConfigGroupBox.Controls.Add(this.mplTextBox);
            this.rrConfigGroupBox.Controls.Add(this.rrDefaultCheckBox);
            this.rrConfigGroupBox.Location = new System.Drawing.Point(8, 244);
            this.rrConfigGroupBox.Name = "rrConfigGroupBox";
            this.rrConfigGroupBox.Size = new System.Drawing.Size(394, 182);
            this.rrConfigGroupBox.TabIndex = 4;
            this.rrConfigGroupBox.TabStop = false;
            this.rrConfigGroupBox.Text = "ObvaRo Configuration";
            // 
            // SetRRParamsCheckBox
            // 
            this.SetRRParamsCheckBox.Location = new System.Drawing.Point(72, 116);
            this.SetRRParamsCheckBox.Name = "SetRRParamsCheckBox";
            this.SetRRParamsCheckBox.Size = new System.Drawing.Size(291, 24);
            this.SetRRParamsCheckBox.TabIndex = 13;
            this.SetRRParamsCheckBox.Text = "Set ObvaRo configuration parameters";
            this.SetRRParamsCheckBox.CheckedChanged += new System.EventHandler(this.SetRRParamsCheckBoxCheckedChanged);
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(56, 82);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(152, 23);
            this.label7.TabIndex = 12;
            this.label7.Text = "Maximum lengths:";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // mnlTextBox
            // 
            this.mnlTextBox.Enabled = false;
            this.mnlTextBox.Location = new System.Drawing.Point(216, 85);
            this.mnlTextBox.Name = "mnlTextBox";
            this.mnlTextBox.Size = new System.Drawing.Size(100, 20);
            this.mnlTextBox.TabIndex = 11;
            this.mnlTextBox.Leave += new System.EventHandler(this.MnlTextBoxLeave);
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(19, 52);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(189, 23);
            this.label6.TabIndex = 10;
            this.label6.Text = "Length measurement delta (ms):";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lmdTextBox
            // 
            this.lmdTextBox.Enabled = false;
            this.lmdTextBox.Location = new System.Drawing.Point(216, 55);
            this.lmdTextBox.Name = "lmdTextBox";
            this.lmdTextBox.Size = new System.Drawing.Size(100, 20);
            this.lmdTextBox.TabIndex = 9;
            this.lmdTextBox.Leave += new System.EventHandler(this.LmdTextBoxLeave);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(56, 23);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(152, 23);
            this.label5.TabIndex = 2;
            this.label5.Text = "Minimum pause length (ms):";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // mplTextBox
            // 
            this.mplTextBox.Enabled = false;
            this.mplTextBox.Location = new System.Drawing.Point(216, 24);
            this.mplTextBox.Name = "mplTextBox";
            this.mplTextBox.Size = new System.Drawing.Size(100, 20);
            this.mplTextBox.TabIndex = 8;
            this.mplTextBox.Leave += new System.EventHandler(this.MplTextBoxLeave);
            // 
            // rrDefaultCheckBox
            // 
            this.rrDefaultCheckBox.Location = new System.Drawing.Point(72, 146);
            this.rrDefaultCheckBox.Name = "rrDefaultCheckBox";
            this.rrDefaultCheckBox.Size = new System.Drawing.Size(291, 24);
            this.rrDefaultCheckBox.TabIndex = 7;
            this.rrDefaultCheckBox.Text = "Set parameters on start-up";
            // 
            // macroGroupBox
            // 
            this.macroGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.macroGroupBox.Controls.Add(this.seqRadioButton);
            this.macroGroupBox.Controls.Add(this.interleaveRadioButton);
            this.macroGroupBox.Location = new System.Drawing.Point(8, 432);
            this.macroGroupBox.Name = "macroGroupBox";
            this.macroGroupBox.Size = new System.Drawing.Size(394, 83);
            this.macroGroupBox.TabIndex = 5;
            this.macroGroupBox.TabStop = false;
            this.macroGroupBox.Text = "Macro Output Options";
            // 
            // seqRadioButton
            // 
            this.seqRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.seqRadioButton.Location = new System.Drawing.Point(112, 45);
            this.seqRadioButton.Name = "seqRadioButton";
            this.seqRadioButton.Size = new System.Drawing.Size(184, 24);
            this.seqRadioButton.TabIndex = 10;
            this.seqRadioButton.Text = "Sequential Macro Output";
            // 
            // interleaveRadioButton
            // 
            this.interleaveRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.interleaveRadioButton.Location = new System.Drawing.Point(112, 20);
            this.interleaveRadioButton.Name = "interleaveRadioButton";
            this.interleaveRadioButton.Size = new System.Drawing.Size(184, 24);
            this.interleaveRadioButton.TabIndex = 9;
            this.interleaveRadioButton.Text = "Interleaved Macro Output";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.irNetboxSearchCheckBox);
            this.groupBox1.Location = new System.Drawing.Point(8, 521);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(394, 72);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Network Device Support";
            // 
            // irNetboxSearchCheckBox
            // 
            this.irNetboxSearchCheckBox.AutoSize = true;
            this.irNetboxSearchCheckBox.Location = new System.Drawing.Point(51, 34);
            this.irNetboxSearchCheckBox.Name = "irNetboxSearchCheckBox";
            this.irNetboxSearchCheckBox.Size = new System.Drawing.Size(263, 17);
            this.irNetboxSearchCheckBox.TabIndex = 0;
            this.irNetboxSearchCheckBox.Text = "Include network devices in ObvaRo device search";
            this.irNetboxSearchCheckBox.UseVisualStyleBackColor = true;
            // 
            // OptionsDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(410, 637);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.macroGroupBox);
            this.Controls.Add(this.rrConfigGroupBox);
            this.Controls.Add(this.mouseControlGroupBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.generalGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "OptionsDialog";
            this.Text = "ObvaRo Control Options";
            this.generalGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.postActionDelayUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.keyPressDelayUpDown)).EndInit();
            this.mouseControlGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mouseMaxSpeedUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mouseAccelUpDown)).EndInit();
            this.rrConfigGroupBox.ResumeLayout(false);
            this.rrConfigGroupBox.PerformLayout();
            this.macroGroupBox.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }


        /// <summary>
        /// Handle ok click
        /// </summary>
        void OkButtonClick(object sender, EventArgs e)
        {
            // Enter accepts without leaving a timing box, so its text is checked here too; a
            // refused value keeps the dialog open.
            MplTextBoxLeave(sender, e);
            LmdTextBoxLeave(sender, e);
            MnlTextBoxLeave(sender, e);
            // Each handler runs even after an earlier one fails, so every bad box shows its own
            // message before the return.
            if (DialogResult == DialogResult.None) return;
            // The casts drop nothing because these up-downs show whole numbers only.
            options.PostActionDelay = (int)postActionDelayUpDown.Value;
            options.EnableIROnStartup = enableStartupCheckBox.Checked;
            options.HideOnMinimize = hideOnMinCheckBox.Checked;
            options.MouseAccelerationFactor = (int)mouseAccelUpDown.Value;
            options.MouseMaxSpeed = (int)mouseMaxSpeedUpDown.Value;
            options.SetRRParams = rrDefaultCheckBox.Checked;
            if (mplTextBox.Text != options.RRMinPauseValue.ToString("F2")) options.RRMinPauseValue = Convert.ToDouble(mplTextBox.Text);
            // Example: a stored 0.0625 shows as "0.063"; left untouched it stays 0.0625, while
            // typing "0.07" stores 0.07.
            if (lmdTextBox.Text != options.RRLengthDeltaValue.ToString("F3")) options.RRLengthDeltaValue = Convert.ToDouble(lmdTextBox.Text);
            // Written without a text comparison, since an int's plain ToString reads back exactly.
            options.RRMaxLengthsValue = Convert.ToInt32(mnlTextBox.Text);
            options.DoIrNetBoxSearch = irNetboxSearchCheckBox.Checked;
            // Sequential is stored whenever the interleave button is not checked.
            options.MacroOrdering = interleaveRadioButton.Checked ? MacroQueue.MacroOrdering.Interleave :
                                                                    MacroQueue.MacroOrdering.Sequential;
            // When no mapping sets exist, the combo choice is discarded; with no item selected,
            // null is assigned.
            if (PriroRaForm.Instance.AllMappingSets != null)
                PriroRaForm.Instance.AllMappingSets.DefaultMappingSet = (string)defaultMapSetComboBox.SelectedItem;
        }

        void MplTextBoxLeave(object sender, EventArgs e)
        {
            try
            {
                minPauseValSave = Convert.ToDouble(mplTextBox.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Parameter Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                mplTextBox.Text = minPauseValSave.ToString("F2");
                DialogResult = DialogResult.None;
            }
        }

        void LmdTextBoxLeave(object sender, EventArgs e)
        {
            try
            {
                lengthDeltaValSave = Convert.ToDouble(lmdTextBox.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Parameter Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                lmdTextBox.Text = lengthDeltaValSave.ToString("F3");
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Whole numbers only: "12.5" fails with FormatException and "99999999999" with
        /// OverflowException, and either way the box reverts to the last accepted count.
        /// </summary>
        void MnlTextBoxLeave(object sender, EventArgs e)
        {
            try
            {
                maxLengthsValSave = Convert.ToInt32(mnlTextBox.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Parameter Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                mnlTextBox.Text = maxLengthsValSave.ToString();
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Unchecking only disables the boxes; their text is kept and OkButtonClick still reads it.
        /// </summary>
        void SetRRParamsCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            mplTextBox.Enabled = SetRRParamsCheckBox.Checked;
            lmdTextBox.Enabled = SetRRParamsCheckBox.Checked;
            // For MKIV and ObvaRoX types the max-lengths box keeps its current state. Since it
            // starts disabled, it stays disabled for them.
            if(LocationInfo.IsMKIV(rrType) || LocationInfo.IsObvaRoX(rrType)) return;
            mnlTextBox.Enabled = SetRRParamsCheckBox.Checked;
        }
    }
}
