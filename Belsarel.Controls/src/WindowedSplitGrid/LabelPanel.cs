/*
 * Shows one auto-sized label centred on a coloured, bordered panel. Any change that can move or
 * resize the label (new text, new font, a width set through this class, or a Resize) ends in
 * centerLabel, which works out both offsets again from the current sizes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace Belsarel.Controls.WindowedSplitGrid
{
    public partial class LabelPanel : UserControl
    {
        public override string Text
        {
            get { return mLabel.Text; }
            // The label sizes itself to the new text, so it is centred again afterwards.
            set
            {
                mLabel.Text = value;
                centerLabel();
            }
        }

        public Font textFont
        {
            get { return mLabel.Font; }
            set
            {
                mLabel.Font = value;
                // A new font changes the auto-sized label's size, so it is centred again.
                centerLabel();
            }
        }

        public Color color
        {
            get { return this.BackColor; }
            set { this.BackColor = value; }
        }

        public Color FontColor
        {
            get { return mLabel.ForeColor; }
            set { mLabel.ForeColor = value; }
        }

        /// <summary>
        /// This hides the base Width rather than overriding it, so a width set through a Control
        /// reference skips this setter; the Resize handler still centres the label in that case.
        /// </summary>
        public new int Width
        {
            get { return base.Width; }
            set
            {
                base.Width = value;
                centerLabel();
            }
        }

        public LabelPanel()
        {
            InitializeComponent();

            Text = this.Name;

            BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        }

        private void LabelPanel_Resize(object sender, EventArgs e)
        {
            centerLabel();
        }

        /// <summary>
        /// Integer division rounds each offset down: a 540×139 panel with a 35×13 label puts the
        /// label at left 252, top 63.
        /// </summary>
        private void centerLabel()
        {
            int xPos = (Width - mLabel.Width) / 2;

            mLabel.Top = (this.Height - mLabel.Height) / 2;
            mLabel.Left = xPos;
        }
    }
}
