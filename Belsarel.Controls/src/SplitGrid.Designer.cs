namespace Belsarel.Controls
{
    partial class SplitGrid
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.middleEdit = new System.Windows.Forms.Panel();
            this.bottomGrid = new FastDataGridView();
            this.topGrid = new FastDataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.bottomGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.topGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // middleEdit
            // 
            this.middleEdit.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.middleEdit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.middleEdit.Location = new System.Drawing.Point(0, 178);
            this.middleEdit.Name = "middle";
            this.middleEdit.Size = new System.Drawing.Size(619, 32);
            this.middleEdit.TabIndex = 0;
            // 
            // bottomGrid
            // 
            this.bottomGrid.AllowUserToAddRows = false;
            this.bottomGrid.AllowUserToDeleteRows = false;
            this.bottomGrid.AllowUserToResizeColumns = false;
            this.bottomGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bottomGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.bottomGrid.ColumnHeadersVisible = false;
            this.bottomGrid.Location = new System.Drawing.Point(0, 237);
            this.bottomGrid.Name = "bottom";
            this.bottomGrid.ReadOnly = true;
            this.bottomGrid.RowHeadersVisible = false;
            this.bottomGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.bottomGrid.Size = new System.Drawing.Size(619, 149);
            this.bottomGrid.TabIndex = 3;
            this.bottomGrid.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gridSelectedChanged);
            this.bottomGrid.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.topGrid_ColumnWidthChanged);
            this.bottomGrid.Scroll += new System.Windows.Forms.ScrollEventHandler(this.bottomGrid_Scroll);
            this.bottomGrid.SelectionChanged += new System.EventHandler(this.gridSelectionChanged);
            // 
            // topGrid
            // 
            this.topGrid.AllowUserToAddRows = false;
            this.topGrid.AllowUserToDeleteRows = false;
            this.topGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.topGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.topGrid.Location = new System.Drawing.Point(0, 0);
            this.topGrid.Name = "top";
            this.topGrid.ReadOnly = true;
            this.topGrid.RowHeadersVisible = false;
            this.topGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.topGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.topGrid.Size = new System.Drawing.Size(619, 154);
            this.topGrid.TabIndex = 2;
            this.topGrid.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gridSelectedChanged);
            this.topGrid.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.topGrid_ColumnWidthChanged);
            this.topGrid.Scroll += new System.Windows.Forms.ScrollEventHandler(this.topGrid_Scroll);
            this.topGrid.SelectionChanged += new System.EventHandler(this.gridSelectionChanged);
            // 
            // SplitGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.middleEdit);
            this.Controls.Add(this.bottomGrid);
            this.Controls.Add(this.topGrid);
            this.Name = "SplitGrid";
            this.Size = new System.Drawing.Size(619, 386);
            this.SizeChanged += new System.EventHandler(this.resize);
            ((System.ComponentModel.ISupportInitialize)(this.bottomGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.topGrid)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel middleEdit;
        private FastDataGridView bottomGrid;
        private FastDataGridView topGrid;
    }
}
