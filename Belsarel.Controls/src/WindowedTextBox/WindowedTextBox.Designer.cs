namespace Belsarel.Controls.WindowedTextBox
{
    partial class WindowedTextBox
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mTextBox = new System.Windows.Forms.RichTextBox();
            this.vscrollbar = new System.Windows.Forms.VScrollBar();
            this.SuspendLayout();
            // 
            // mTextBox
            // 
            this.mTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.mTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.mTextBox.Location = new System.Drawing.Point(3, -1);
            this.mTextBox.Multiline = true;
            this.mTextBox.Name = "textBox";
            this.mTextBox.ReadOnly = true;
            this.mTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Horizontal;
            this.mTextBox.Size = new System.Drawing.Size(275, 312);
            this.mTextBox.TabIndex = 1;
            // 
            // vscrollbar
            // 
            this.vscrollbar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.vscrollbar.Location = new System.Drawing.Point(308, 0);
            this.vscrollbar.Name = "scrollbar";
            this.vscrollbar.Size = new System.Drawing.Size(17, 314);
            this.vscrollbar.TabIndex = 2;
            // 
            // WindowedTextBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.vscrollbar);
            this.Controls.Add(this.mTextBox);
            this.Name = "WindowedTextBox";
            this.Size = new System.Drawing.Size(324, 314);
            this.Load += new System.EventHandler(this.WindowedTextBox_Load);
            this.Resize += new System.EventHandler(this.WindowedTextBox_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.RichTextBox mTextBox;
        private System.Windows.Forms.VScrollBar vscrollbar;
    }
}
