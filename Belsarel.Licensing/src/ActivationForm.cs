/*
 * Modal dialog that shows the product name, version and this machine's ID, and accepts an
 * activation code. The caller supplies a CodeFcn that maps a machine ID to its expected code. Each
 * text change recomputes that code from the displayed machine ID, enables OK only on an exact
 * match, and shows the red error label otherwise. OK stores the typed code in ActivationCode and
 * closes with DialogResult.OK. Cancel or Escape closes with DialogResult.Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Belsarel.Utilities;
using Belsarel.Utilities.Misc;

namespace Belsarel.Licensing
{
    public class ActivationForm : Form
    {
        /// <summary>
        /// Maps a machine ID to the activation code expected for it; typed text is compared with
        /// its result by ordinal, case-sensitive string equality.
        /// </summary>
        public delegate string CodeFcn(string id);

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox tb_machineID;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.TextBox tb_activationCode;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.Label msg_activation;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label msg_incorrectCode;
        private System.Windows.Forms.TextBox tb_productVersion;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tb_productName;
        private System.Windows.Forms.Label label4;

        bool showTrialPeriodExpiredMsg;
        string productName;
        string productVersion;
        CodeFcn codeFcn;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivationForm));
            this.tb_machineID = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.button_OK = new System.Windows.Forms.Button();
            this.tb_activationCode = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.msg_activation = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.msg_incorrectCode = new System.Windows.Forms.Label();
            this.tb_productVersion = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tb_productName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // tb_machineID
            // 
            this.tb_machineID.Location = new System.Drawing.Point(102, 162);
            this.tb_machineID.Name = "tb_machineID";
            this.tb_machineID.ReadOnly = true;
            this.tb_machineID.Size = new System.Drawing.Size(285, 20);
            this.tb_machineID.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 165);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(62, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Machine ID";
            // 
            // button_OK
            // 
            this.button_OK.Location = new System.Drawing.Point(323, 329);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(64, 23);
            this.button_OK.TabIndex = 2;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // tb_activationCode
            // 
            this.tb_activationCode.Location = new System.Drawing.Point(102, 242);
            this.tb_activationCode.Name = "tb_activationCode";
            this.tb_activationCode.Size = new System.Drawing.Size(285, 20);
            this.tb_activationCode.TabIndex = 0;
            this.tb_activationCode.TextChanged += new System.EventHandler(this.textbox_changed);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 245);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(82, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Activation Code";
            // 
            // button_Cancel
            // 
            this.button_Cancel.Location = new System.Drawing.Point(253, 329);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(64, 23);
            this.button_Cancel.TabIndex = 2;
            this.button_Cancel.Text = "Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // msg_activation
            // 
            this.msg_activation.Location = new System.Drawing.Point(14, 12);
            this.msg_activation.Name = "msg_activation";
            this.msg_activation.Size = new System.Drawing.Size(370, 74);
            this.msg_activation.TabIndex = 0;
            this.msg_activation.Text = "msg_activation";
            this.msg_activation.TextChanged += new System.EventHandler(this.textbox_changed);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(279, 188);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(108, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Copy to clipboard";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // msg_incorrectCode
            // 
            this.msg_incorrectCode.Location = new System.Drawing.Point(15, 273);
            this.msg_incorrectCode.Name = "msg_incorrectCode";
            this.msg_incorrectCode.Size = new System.Drawing.Size(370, 46);
            this.msg_incorrectCode.TabIndex = 0;
            this.msg_incorrectCode.Text = "msg_incorrectCode";
            this.msg_incorrectCode.TextChanged += new System.EventHandler(this.textbox_changed);
            // 
            // tb_productVersion
            // 
            this.tb_productVersion.Location = new System.Drawing.Point(102, 136);
            this.tb_productVersion.Name = "tb_productVersion";
            this.tb_productVersion.ReadOnly = true;
            this.tb_productVersion.Size = new System.Drawing.Size(282, 20);
            this.tb_productVersion.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 139);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(42, 13);
            this.label3.TabIndex = 1;
            this.label3.Text = "Version";
            // 
            // tb_productName
            // 
            this.tb_productName.Location = new System.Drawing.Point(102, 110);
            this.tb_productName.Name = "tb_productName";
            this.tb_productName.ReadOnly = true;
            this.tb_productName.Size = new System.Drawing.Size(282, 20);
            this.tb_productName.TabIndex = 0;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(13, 113);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(44, 13);
            this.label4.TabIndex = 1;
            this.label4.Text = "Product";
            // 
            // ActivationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(398, 364);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.msg_incorrectCode);
            this.Controls.Add(this.tb_activationCode);
            this.Controls.Add(this.tb_productName);
            this.Controls.Add(this.tb_productVersion);
            this.Controls.Add(this.tb_machineID);
            this.Controls.Add(this.msg_activation);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ActivationForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Activation";
            this.Load += new System.EventHandler(this.ActivationForm_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ActivationForm_KeyPress);
            this.KeyPreview = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Stays null unless the user leaves through OK, and OK is enabled only while the typed
        /// text matches the expected code.
        /// </summary>
        string activationCode;
        public string ActivationCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return activationCode; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { activationCode = value; }
        }

        /// <summary>
        /// codeFcn must be non-null, because textbox_changed invokes it on every text change,
        /// including the changes Load raises. TopMost keeps the dialog above other windows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActivationForm(string productName, string productVersion, CodeFcn codeFcn, bool showTrialPeriodExpiredMsg)
        {
            InitializeComponent();
            this.productName = productName;
            this.productVersion = productVersion;
            this.codeFcn = codeFcn;
            this.showTrialPeriodExpiredMsg = showTrialPeriodExpiredMsg;
            TopMost = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ActivationForm_Load(object sender, EventArgs e)
        {
            string expiredStr = showTrialPeriodExpiredMsg ? Resources.msg_trialPeriodExpired + " " : "";

            msg_activation.Text = expiredStr + Resources.msg_activation;
            msg_incorrectCode.BackColor = msg_incorrectCode.BackColor; // Necessary to initialize the background color (!?)
            msg_incorrectCode.ForeColor = System.Drawing.Color.Red;
            msg_incorrectCode.Text = Resources.msg_incorrectCode;
            // Must follow the Text assignments. Each of them raises textbox_changed, which shows
            // this label whenever the empty code box does not match, so hiding it last starts the
            // dialog without the error.
            msg_incorrectCode.Visible = false;

            button_OK.Enabled = false;

            // Font that is easier to read
            Font old_f = tb_machineID.Font;
            // One monospace font keeps the original size and is shared by all four text boxes.
            Font new_f = new Font(FontFamily.GenericMonospace, old_f.Size, FontStyle.Regular);
            tb_productName.Font = new_f;
            tb_productVersion.Font = new_f;
            tb_machineID.Font = new_f;
            tb_activationCode.Font = new_f;

            // Populate
            tb_productName.Text = productName;
            tb_productVersion.Text = productVersion;
            tb_machineID.Text = Hardware.getMachineID();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void button_Cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void button_OK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            ActivationCode = tb_activationCode.Text;
            Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void textbox_changed(object sender, EventArgs e)
        {
            // The expected code is recomputed on each change, so the OK state tracks the current
            // text. An empty box matches only if codeFcn returns an empty string.
            if (tb_activationCode.Text == codeFcn(tb_machineID.Text))
            {
                button_OK.Enabled = true;
                msg_incorrectCode.Visible = false;
            }
            else
            {
                button_OK.Enabled = false;
                msg_incorrectCode.Visible = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ActivationForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            char c = e.KeyChar;
            // KeyPreview lets the form see keys before the focused control does. Character 27 is
            // Escape, which is handled as Cancel.
            if (c == (char)27)
            {
                button_Cancel_Click(sender, e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void button1_Click(object sender, EventArgs e)
        {
            // Copies three newline-separated lines such as "Product: X", "Version: 1.0" and
            // "MachineID: ...". Nothing is copied when the machine ID is empty.
            if (tb_machineID.Text.Length > 0)
            {
                Clipboard.SetText(string.Format("Product: {0}\nVersion: {1}\nMachineID: {2}",
                    tb_productName.Text, tb_productVersion.Text, tb_machineID.Text));
            }
        }
    }
}
