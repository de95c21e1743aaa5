/*
 * Collects the settings for a cleanser run: the output file path, field delimiter and text
 * qualifier tokens, a dedupe mode with its column number, and a flag to merge all files in the
 * directory. Load fills the delimiter and qualifier lists from TokenFactory and restores the saved
 * path and tokens. OK checks that a file name is shown, copies the control values into fields,
 * saves three of them and closes. getParams then returns those fields to the caller under fixed
 * string keys.
 */
#region

using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Belsarel.Analytical_2;
using Belsarel.IElements;
using Settings = Belsarel.Fathom.Settings;
using DedupeOption = Belsarel.Modules.Cleanser.DedupeOption;

#endregion

namespace Belsarel.Modules
{
    /// <summary>
    /// Dialog that collects cleanser output options and persists the file name, delimiter and
    /// qualifier in application settings, which pre-fill them the next time it opens.
    /// </summary>
    internal class CleanserInputDlg : ModuleInputDlg
    {
        private IContainer components;
        private TextBox tb_file;
        private ComboBox cb_delimiter;
        private ComboBox cb_qualifier;
        private Label label3;
        private Label label2;
        private Label label1;
        private Button buttonFileSelect;
        private CheckBox checkBox_allFilesInDir;
        private Label label4;
        private ComboBox cb_dedupeOption;
        private Label label5;
        private GroupBox groupBox1;
        private NumericUpDown numeric_deDupeColNo;
        private Label label6;
        /// <summary>
        /// Full path of the output file; tb_file shows only its last component and the tooltip
        /// shows this whole value.
        /// </summary>
        private string outputPath;
        private Token outputFieldDelimiter;
        private Token outputTextQualifier;
        private bool allFilesInDir;
        private DedupeOption dedupingOption;
        /// <summary>
        /// Zero-based copy of the numeric control: a shown 3 is stored as 2, and the control's
        /// minimum of 1 gives 0, so the control cannot produce a negative value here.
        /// </summary>
        private int dedupeColNo;
        private Settings settings;
        private ToolTip toolTip1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the controls and wires the Click, Load and SelectedIndexChanged
        /// handlers; bOK and bCancel are not created here, only moved and given their handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.tb_file = new TextBox();
            this.cb_delimiter = new ComboBox();
            this.cb_qualifier = new ComboBox();
            this.label3 = new Label();
            this.label2 = new Label();
            this.label1 = new Label();
            this.buttonFileSelect = new Button();
            this.checkBox_allFilesInDir = new CheckBox();
            this.label4 = new Label();
            this.cb_dedupeOption = new ComboBox();
            this.label5 = new Label();
            this.groupBox1 = new GroupBox();
            this.numeric_deDupeColNo = new NumericUpDown();
            this.label6 = new Label();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_deDupeColNo)).BeginInit();
            this.SuspendLayout();
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(217, 327);
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            //
            // bOK
            //
            this.bOK.Location = new System.Drawing.Point(298, 327);
            this.bOK.Click += new System.EventHandler(this.bOK_Click);
            // 
            // tb_file
            // 
            this.tb_file.Location = new System.Drawing.Point(80, 22);
            this.tb_file.Name = "tb_file";
            this.tb_file.ReadOnly = true;
            this.tb_file.Size = new System.Drawing.Size(228, 20);
            this.tb_file.TabIndex = 11;
            // 
            // cb_delimiter
            // 
            this.cb_delimiter.FormattingEnabled = true;
            this.cb_delimiter.Location = new System.Drawing.Point(80, 49);
            this.cb_delimiter.Name = "cb_delimiter";
            this.cb_delimiter.Size = new System.Drawing.Size(100, 21);
            this.cb_delimiter.TabIndex = 16;
            // 
            // cb_qualifier
            // 
            this.cb_qualifier.FormattingEnabled = true;
            this.cb_qualifier.Location = new System.Drawing.Point(80, 77);
            this.cb_qualifier.Name = "cb_qualifier";
            this.cb_qualifier.Size = new System.Drawing.Size(100, 21);
            this.cb_qualifier.TabIndex = 17;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(20, 80);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(45, 13);
            this.label3.TabIndex = 15;
            this.label3.Text = "Qualifier";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(20, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(47, 13);
            this.label2.TabIndex = 12;
            this.label2.Text = "Delimiter";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(23, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "File";
            // 
            // buttonFileSelect
            // 
            this.buttonFileSelect.Location = new System.Drawing.Point(314, 21);
            this.buttonFileSelect.Name = "buttonFileSelect";
            this.buttonFileSelect.Size = new System.Drawing.Size(49, 23);
            this.buttonFileSelect.TabIndex = 14;
            this.buttonFileSelect.Text = "Select";
            this.buttonFileSelect.UseVisualStyleBackColor = true;
            this.buttonFileSelect.Click += new System.EventHandler(this.buttonFileSelect_Click);
            // 
            // checkBox_allFilesInDir
            // 
            this.checkBox_allFilesInDir.AutoSize = true;
            this.checkBox_allFilesInDir.Location = new System.Drawing.Point(22, 253);
            this.checkBox_allFilesInDir.Name = "checkBox_allFilesInDir";
            this.checkBox_allFilesInDir.Size = new System.Drawing.Size(148, 17);
            this.checkBox_allFilesInDir.TabIndex = 19;
            this.checkBox_allFilesInDir.Text = "Merge all files in directory*";
            this.checkBox_allFilesInDir.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(42, 280);
            this.label4.MaximumSize = new System.Drawing.Size(250, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(239, 26);
            this.label4.TabIndex = 21;
            this.label4.Text = "*The format of the chosen file will be used as the template for the others.";
            // 
            // cb_dedupeOption
            //
            this.cb_dedupeOption.FormattingEnabled = true;
            this.cb_dedupeOption.Location = new System.Drawing.Point(81, 39);
            this.cb_dedupeOption.Name = "cb_dedupeOption";
            this.cb_dedupeOption.Size = new System.Drawing.Size(114, 21);
            this.cb_dedupeOption.TabIndex = 22;
            this.cb_dedupeOption.SelectedIndexChanged += new System.EventHandler(this.dedupeOption_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(17, 42);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(58, 13);
            this.label5.TabIndex = 15;
            this.label5.Text = "De-Duping";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.numeric_deDupeColNo);
            this.groupBox1.Controls.Add(this.cb_dedupeOption);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Location = new System.Drawing.Point(12, 117);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(263, 121);
            this.groupBox1.TabIndex = 23;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Removal of duplicate records";
            // 
            // numeric_deDupeColNo
            // 
            this.numeric_deDupeColNo.Location = new System.Drawing.Point(81, 77);
            this.numeric_deDupeColNo.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numeric_deDupeColNo.Name = "numeric_deDupeColNo";
            this.numeric_deDupeColNo.Size = new System.Drawing.Size(56, 20);
            this.numeric_deDupeColNo.TabIndex = 23;
            this.numeric_deDupeColNo.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(17, 79);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(42, 13);
            this.label6.TabIndex = 15;
            this.label6.Text = "Column";
            // 
            // CleanserInputDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(386, 362);
            this.Controls.Add(this.tb_file);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.cb_delimiter);
            this.Controls.Add(this.checkBox_allFilesInDir);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.cb_qualifier);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonFileSelect);
            this.Name = "CleanserInputDlg";
            this.Text = "Output File";
            this.Load += new System.EventHandler(this.CleanserInputDlg_Load);
            this.Controls.SetChildIndex(this.buttonFileSelect, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.cb_qualifier, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.checkBox_allFilesInDir, 0);
            this.Controls.SetChildIndex(this.cb_delimiter, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.tb_file, 0);
            this.Controls.SetChildIndex(this.bOK, 0);
            this.Controls.SetChildIndex(this.bCancel, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_deDupeColNo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public CleanserInputDlg()
        {
            this.InitializeComponent();
            // Settings.Default is the shared instance, so values saved here are seen by every
            // other user of these settings.
            settings = Settings.Default;
            // Created here rather than in InitializeComponent; Load and the file button both call
            // SetToolTip on it, so it must exist before the form is shown.
            toolTip1 = new ToolTip();
            this.tb_file.ReadOnly = true;
            // A read-only WinForms TextBox turns grey by default; setting it to white keeps it
            // looking like an input field.
            this.tb_file.BackColor = System.Drawing.Color.White;
        }

        private void CleanserInputDlg_Load(object sender, EventArgs e)
        {
            // Items are added on Load rather than in the constructor, so this list exists only
            // after the form is shown.
            this.cb_delimiter.Items.AddRange(TokenFactory.getFieldDelimiters());
            this.cb_qualifier.Items.AddRange(TokenFactory.getTextQualifiers());
            // Index 0 is a fallback; the saved token chosen below replaces it when it matches an
            // item, otherwise index 0 is kept (Mono clears the selection, so it is set again).
            cb_delimiter.SelectedIndex = 0;
            cb_qualifier.SelectedIndex = 0;
            outputPath = settings.cleanser_outputFilename;
            // If the saved path is empty the box stays empty, and OK refuses to close until a file
            // is chosen with Select.
            tb_file.Text = System.IO.Path.GetFileName(outputPath);
            this.tb_file.BackColor = System.Drawing.Color.White;
            toolTip1.SetToolTip(tb_file, outputPath);
            // Selecting by object only works if Token equality matches a token rebuilt from its
            // xml text against the one in the list.
            cb_delimiter.SelectedItem = TokenFactory.fromXml(settings.cleanser_outputFieldDelimiter);
            cb_qualifier.SelectedItem = TokenFactory.fromXml(settings.cleanser_outputTextQualifier);
            if (cb_delimiter.SelectedIndex < 0) cb_delimiter.SelectedIndex = 0;
            if (cb_qualifier.SelectedIndex < 0) cb_qualifier.SelectedIndex = 0;

            // The three dedupe options must be added before SelectedIndex is set, because that
            // triggers the change handler, which casts SelectedItem.
            cb_dedupeOption.Items.Add(DedupeOption.none);
            cb_dedupeOption.Items.Add(DedupeOption.column);
            cb_dedupeOption.Items.Add(DedupeOption.record);
            cb_dedupeOption.SelectedIndex = 0;
            // The column number only applies to column dedupe; the index-changed handler keeps
            // this in step afterwards.
            numeric_deDupeColNo.Enabled = false;
            checkBox_allFilesInDir.Checked = false;
        }

        /// <summary>
        /// Cancelling the save dialog leaves outputPath, the shown name and the tooltip unchanged.
        /// A save dialog is used so the user can name a file that does not exist yet.
        /// </summary>
        private void buttonFileSelect_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    outputPath = saveFileDialog.FileName;
                    tb_file.Text = System.IO.Path.GetFileName(outputPath);
                    toolTip1.SetToolTip(tb_file, outputPath);
                }
            }
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void bOK_Click(object sender, EventArgs e)
        {
            // Only the shown name is checked; outputPath is what is returned and saved, and it
            // comes from settings or the save dialog.
            if (tb_file.Text.Length == 0)
            {
                MessageBox.Show("Please specify an output file.");
                return;
            }
            

            // These fields are only set on OK, so getParams before a successful OK reads null
            // tokens and throws.
            outputFieldDelimiter = tokenOf(cb_delimiter);
            outputTextQualifier = tokenOf(cb_qualifier);
            allFilesInDir = checkBox_allFilesInDir.Checked;
            // The cast unboxes one of the three DedupeOption values added in Load.
            dedupingOption = (DedupeOption)cb_dedupeOption.SelectedItem;
            // The control shows the column 1-based (its minimum is 1); the Cleanser takes it
            // zero-based.
            dedupeColNo = (int)numeric_deDupeColNo.Value - 1;

            settings.cleanser_outputFilename = outputPath;
            settings.cleanser_outputFieldDelimiter = outputFieldDelimiter.xml;
            settings.cleanser_outputTextQualifier = outputTextQualifier.xml;
            // Only output path, delimiter and qualifier are persisted; dedupe and merge choices
            // reset on each Load.
            settings.Save();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The listed token whose label the box shows, or one made from text typed into the box
        /// (which leaves the selection as it was under Mono, and empty under .NET).
        /// </summary>
        private static Token tokenOf(ComboBox box)
        {
            // FindStringExact ignores case and returns -1 when no item text matches, which sends
            // the typed text to TokenFactory.fromXml instead.
            int ndx = box.FindStringExact(box.Text);
            return ndx >= 0 ? (Token)box.Items[ndx] : TokenFactory.fromXml(box.Text);
        }

        /// <summary>
        /// Tokens are passed as their xml text, the same form stored in settings, rather than as
        /// Token objects; the values come from the last accepted OK.
        /// </summary>
        public override System.Collections.Generic.Dictionary<String, Object> getParams()
        {
            var moduleParams = new System.Collections.Generic.Dictionary<String, Object>();
            moduleParams.Add("outputFile", outputPath);
            moduleParams.Add("outputFieldDelimiter", outputFieldDelimiter.xml);
            moduleParams.Add("outputTextQualifier", outputTextQualifier.xml);
            moduleParams.Add("allFilesInDir", allFilesInDir);
            // The enum is passed as its name, not as the value.
            moduleParams.Add("dedupingOption", dedupingOption.ToString());
            moduleParams.Add("dedupingColumnNumber", dedupeColNo);
            return moduleParams;
        }


        private void dedupeOption_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs on every index change, including the one Load triggers when it selects none, so
            // the column box is enabled only while column is selected.
            if ((DedupeOption)cb_dedupeOption.SelectedItem == DedupeOption.column)
            {
                numeric_deDupeColNo.Enabled = true;
            }
            else
            {
                numeric_deDupeColNo.Enabled = false;
            }
        }
    }
}
