/*
 * Collects profiling options: how many rows to read in each file, whether to process every file in
 * the directory, and whether to count distinct field values and duplicate records. Load resets the
 * controls, the radio handler enables the row limit box only for the Max option, and OK validates
 * the limit, copies the control states into fields and closes. getParams returns those fields
 * under fixed keys, so it reflects the last accepted OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Belsarel.Analytical_2;

namespace Belsarel.Modules
{
    /// <summary>
    /// Dialog that collects profiling options; nothing is persisted, and every Load resets the
    /// defaults.
    /// </summary>
    internal class ProfilerInputDlg : ModuleInputDlg
    {
        private IContainer components;
        private CheckBox checkBox_allFilesInDir;
        private RadioButton radioFull;
        private RadioButton radioPartial;
        private TextBox tb_maxRows;
        /// <summary>
        /// Sent as maxRowsToProfile: int.MaxValue when All is chosen, otherwise a parsed value of
        /// at least 1.
        /// </summary>
        private int maxRows;
        private GroupBox groupBox1;
        private Label label1;
        private bool allFilesInDir;
        private bool trackDistinctFields;
        private bool trackDistinctRecords;
        GroupBox groupBox2;
        private Label label2;
        private CheckBox checkbox_distinctRecords;
        private CheckBox checkbox_distinctFields;

        public ProfilerInputDlg()
        {
            this.InitializeComponent();
        }

        private void ProfilerInputDlg_Load(object sender, EventArgs e)
        {
            // Same default as the designer sets in InitializeComponent.
            tb_maxRows.Text = "1000";
            radioFull.Checked = true;
            // Set explicitly so the pair is consistent even before the radio group handler runs.
            radioPartial.Checked = !radioFull.Checked;
            tb_maxRows.Enabled = !radioFull.Checked;
            checkBox_allFilesInDir.Checked = false;
            checkbox_distinctFields.Checked = true;
            checkbox_distinctRecords.Checked = true;
        }

        /// <summary>
        /// Both radio buttons share this handler, so it runs twice per switch; it reads the current
        /// state rather than the sender.
        /// </summary>
        private void radio_CheckedChanged(object sender, EventArgs e)
        {
            // Enabled follows radioPartial alone, so if neither button were checked the box would
            // be disabled.
            if (radioPartial.Checked)
            {
                tb_maxRows.Enabled = true;
            }
            else
            {
                tb_maxRows.Enabled = false;
            }
        }

        private void bCancel_ButtonClick(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
            base.Close();
        }
 
        private void bOK_ButtonClick(object sender, EventArgs e)
        {
            // The initial 1000 is overwritten by TryParse and is only used when the full option is
            // chosen, where it is ignored.
            int result = 1000;
            if (radioFull.Checked)
            {
                // "All" is passed as int.MaxValue rather than a special flag, so the consumer
                // treats it as an ordinary row limit.
                maxRows = int.MaxValue;
            }
            else if (int.TryParse(tb_maxRows.Text, out result))
            {
                // TryParse accepts zero and negatives, for example "-5", so those are rejected
                // here; values above int.MaxValue fail TryParse.
                if (result < 1)
                {
                    MessageBox.Show("Max rows to profile must be greater than zero.");
                    return;
                }
                // Example: "250" stores 250. With All checked the text is never read, so invalid
                // text in the disabled box does not block OK.
                maxRows = result;
            }
            else
            {
                MessageBox.Show("Please enter a valid integer for the max rows to profile.");
                return;
            }
            
            // Fields are only filled on OK; if the dialog is cancelled, getParams returns 0 and
            // false.
            allFilesInDir = checkBox_allFilesInDir.Checked;
            trackDistinctFields = checkbox_distinctFields.Checked;
            trackDistinctRecords = checkbox_distinctRecords.Checked;
            // Each invalid-input path above returns before this point, so the dialog stays open
            // and the fields keep their earlier values.
            base.DialogResult = DialogResult.OK;
            base.Close();
        }

        /// <summary>
        /// A new dictionary is built on each call; its values are boxed int and bool, so a consumer
        /// must unbox them to exactly those types.
        /// </summary>
        public override System.Collections.Generic.Dictionary<String, Object> getParams()
        {
            var moduleParams = new System.Collections.Generic.Dictionary<String, Object>();
            moduleParams.Add("maxRowsToProfile", maxRows);
            moduleParams.Add("allFilesInDir", allFilesInDir);
            moduleParams.Add("trackDistinctFields", trackDistinctFields);
            moduleParams.Add("trackDistinctRecords", trackDistinctRecords);
            return moduleParams;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Placing both radio buttons in groupBox1 makes them mutually exclusive; bOK and bCancel
        /// are only moved and given their handlers here.
        /// </summary>
        private void InitializeComponent()
        {
            this.checkBox_allFilesInDir = new System.Windows.Forms.CheckBox();
            this.radioFull = new System.Windows.Forms.RadioButton();
            this.radioPartial = new System.Windows.Forms.RadioButton();
            this.tb_maxRows = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.checkbox_distinctRecords = new System.Windows.Forms.CheckBox();
            this.checkbox_distinctFields = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();

            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(155, 372);
            this.bCancel.Click += new System.EventHandler(this.bCancel_ButtonClick);

            //
            // bOK
            // 
            this.bOK.Location = new System.Drawing.Point(236, 372);
            this.bOK.Click += new System.EventHandler(this.bOK_ButtonClick);
    
            // 
            // checkBox_allFilesInDir
            // 
            this.checkBox_allFilesInDir.AutoSize = true;
            this.checkBox_allFilesInDir.Location = new System.Drawing.Point(52, 291);
            this.checkBox_allFilesInDir.Name = "checkBox_allFilesInDir";
            this.checkBox_allFilesInDir.Size = new System.Drawing.Size(143, 17);
            this.checkBox_allFilesInDir.TabIndex = 18;
            this.checkBox_allFilesInDir.Text = "Profile all files in directory";
            this.checkBox_allFilesInDir.UseVisualStyleBackColor = true;
            // 
            // radioFull
            // 
            this.radioFull.AutoSize = true;
            this.radioFull.Location = new System.Drawing.Point(21, 32);
            this.radioFull.Name = "radioFull";
            this.radioFull.Size = new System.Drawing.Size(36, 17);
            this.radioFull.TabIndex = 15;
            this.radioFull.TabStop = true;
            this.radioFull.Text = "All";
            this.radioFull.UseVisualStyleBackColor = true;
            this.radioFull.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            // 
            // radioPartial
            // 
            this.radioPartial.AutoSize = true;
            this.radioPartial.Location = new System.Drawing.Point(21, 53);
            this.radioPartial.Name = "radioPartial";
            this.radioPartial.Size = new System.Drawing.Size(48, 17);
            this.radioPartial.TabIndex = 14;
            this.radioPartial.TabStop = true;
            this.radioPartial.Text = "Max:";
            this.radioPartial.UseVisualStyleBackColor = true;
            this.radioPartial.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            // 
            // tb_maxRows
            // 
            this.tb_maxRows.Location = new System.Drawing.Point(69, 52);
            this.tb_maxRows.Name = "tb_maxRows";
            this.tb_maxRows.Size = new System.Drawing.Size(52, 20);
            this.tb_maxRows.TabIndex = 16;
            this.tb_maxRows.Text = "1000";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioFull);
            this.groupBox1.Controls.Add(this.tb_maxRows);
            this.groupBox1.Controls.Add(this.radioPartial);
            this.groupBox1.Location = new System.Drawing.Point(31, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(255, 90);
            this.groupBox1.TabIndex = 19;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Rows to profile in each file";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(49, 312);
            this.label1.MaximumSize = new System.Drawing.Size(200, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(200, 26);
            this.label1.TabIndex = 20;
            this.label1.Text = "The format of the chosen file will be used as the template for the others.";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.checkbox_distinctRecords);
            this.groupBox2.Controls.Add(this.checkbox_distinctFields);
            this.groupBox2.Location = new System.Drawing.Point(31, 118);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(255, 137);
            this.groupBox2.TabIndex = 19;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Count duplicate/distinct";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(18, 84);
            this.label2.MaximumSize = new System.Drawing.Size(230, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(220, 39);
            this.label2.TabIndex = 20;
            this.label2.Text = "This can reduce performance on large files. Leave checked unless profiling times " +
    "are too long.";
            // 
            // checkbox_distinctRecords
            // 
            this.checkbox_distinctRecords.AutoSize = true;
            this.checkbox_distinctRecords.Location = new System.Drawing.Point(21, 53);
            this.checkbox_distinctRecords.Name = "checkbox_distinctRecords";
            this.checkbox_distinctRecords.Size = new System.Drawing.Size(109, 17);
            this.checkbox_distinctRecords.TabIndex = 0;
            this.checkbox_distinctRecords.Text = "Duplicate records";
            this.checkbox_distinctRecords.UseVisualStyleBackColor = true;
            // 
            // checkbox_distinctFields
            // 
            this.checkbox_distinctFields.AutoSize = true;
            this.checkbox_distinctFields.Location = new System.Drawing.Point(21, 31);
            this.checkbox_distinctFields.Name = "checkbox_distinctFields";
            this.checkbox_distinctFields.Size = new System.Drawing.Size(165, 17);
            this.checkbox_distinctFields.TabIndex = 0;
            this.checkbox_distinctFields.Text = "Duplicate/distinct field values";
            this.checkbox_distinctFields.UseVisualStyleBackColor = true;
            // 
            // ProfilerInputDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(323, 407);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.checkBox_allFilesInDir);
            this.Name = "ProfilerInputDlg";
            this.Text = "Profiler";
            this.Load += new System.EventHandler(this.ProfilerInputDlg_Load);
            this.Controls.SetChildIndex(this.bOK, 0);
            this.Controls.SetChildIndex(this.bCancel, 0);
            this.Controls.SetChildIndex(this.checkBox_allFilesInDir, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.groupBox2, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
