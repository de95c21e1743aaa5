/*
 * A text box that suggests items from DataSource as the user types, matching by case-insensitive
 * substring. Each text change rebuilds a ListBox under the input and makes the control taller so
 * the list fits. Up and Down move the selection, Return or Tab commits it and moves focus, and
 * Escape restores the text. The dynamic flag stops filtering while code writes the text. setval
 * holds the value last assigned through Value, which resetTextValue restores.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
namespace Belsarel.Controls
{
    internal class AutoCompleteBox : UserControl {
        public delegate void itemChanged(AutoCompleteBox autoCompleteBox, object item);
        public delegate void lostFocus(AutoCompleteBox autoCompleteBox, EventArgs e);
        public event itemChanged itemValueChanged;
        public event lostFocus leaveFocus;
        /// <summary>
        /// Pixel cap on the suggestion list's height, applied in getMatchingItems.
        /// </summary>
        public int maxListHeight = 200;
        private System.ComponentModel.IContainer components;
        private SubTextBox input;
        private Panel panel;
        private ListBox lb;
        /// <summary>
        /// While false, text changes do not rebuild the list; Value and resetTextValue clear it
        /// around their own writes to input.Text.
        /// </summary>
        private bool dynamic = true;
        private Color boxBackColor = Color.FromArgb(80, 100, 160);
        private Color boxForeColor = Color.FromArgb(255, 255, 255);
        /// <summary>
        /// Value last assigned through the Value property, restored on Escape or when Return or Tab
        /// commits nothing new.
        /// </summary>
        private object setval;
        private object[] dataSource;
        private object value;
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.input = new Belsarel.Controls.SubTextBox();
            this.panel = new System.Windows.Forms.Panel();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            //
            // input
            //
            this.input.Location = new System.Drawing.Point(3, 3);
            this.input.Name = "input";
            this.input.Size = new System.Drawing.Size(148, 20);
            this.input.TabIndex = 0;
            this.input.TextChanged += new System.EventHandler(this.input_TextChange);
            this.input.KeyDown += new System.Windows.Forms.KeyEventHandler(this.input_KeyDown);
            //
            // panel
            //
            this.panel.Controls.Add(this.input);
            this.panel.Location = new System.Drawing.Point(3, 3);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(168, 29);
            this.panel.TabIndex = 1;
            //
            // AutoCompleteBox
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.panel);
            this.Name = "AutoCompleteBox";
            this.Size = new System.Drawing.Size(212, 179);
            this.Load += new System.EventHandler(this.AutoCompleteBox_Load);
            this.Enter += new System.EventHandler(this.AutoCompleteBox_Enter);
            this.Leave += new System.EventHandler(this.AutoCompleteBox_Leave);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);

        }
        public object[] DataSource {
            get { return dataSource; }
            set { dataSource = value;}
        }
        public object Value {
            get { return value; }
            set
            {
                // Clearing dynamic keeps this Text assignment from rerunning getMatchingItems and
                // reopening the list; the caret then moves to the end.
                dynamic = false;
                setval = value;
                this.value = value;
                input.Text = this.value.ToString();
                input.SelectionStart = input.Text.Length;
                dynamic = true;
            }
        }
        public int viewHeight {
            get { return input.Height; }
        }
        public int viewWidth {
            get { return Width; }
        }
        public void resize(int width)
        {
            // The input is one pixel narrower than the panel, matching its one-pixel left offset
            // set on Load.
            panel.Width = width;
            input.Width = width - 1;
            Width = width;
        }
        public AutoCompleteBox()
            : base()
        {
            DoubleBuffered = true;
            BorderStyle = BorderStyle.None;
            Padding = new Padding(0);
            Margin = new Padding(0);
            InitializeComponent();
            // Gives getMatchingItems a collection to loop over before a caller supplies one.
            DataSource = new string[] { "" };
            // The control starts as tall as the text box alone; opening a list makes it taller.
            Height = input.Height;

        }
        public void Reset() {
            if(lb != null)
                closeListBoxes();
            resetTextValue();
        }
        private void AutoCompleteBox_Leave(object sender, EventArgs e)
        {
            if (leaveFocus != null)
                leaveFocus(this, e);
        }
        /// <summary>
        /// GET MATCHING ITEMS IN THE dataSource AND PUT THEM ON A LIST
        /// </summary>
        private void getMatchingItems()
        {
            // Both sides are lowercased, so "an" matches "Banana" and "ANT"; empty text matches
            // every item.
            string match = input.Text.ToLower();
            List<object> results = new List<object>();
            foreach (object item in DataSource)
            {
                string checkme = item.ToString().ToLower();
                if (checkme.Contains(match) || match.Length == 0)
                {
                    results.Add(item);
                }
            }
            // The previous list is disposed and rebuilt on each text change rather than updated in
            // place.
            if (lb != null)
            {
                lb.Dispose();
                lb = null;
                Height = input.Height;
            }
            //populate list if there are (hopefully) matching inputs
            if (results.Count > 0)
            {
                SuspendLayout();
                lb = new ListBox
                {
                    Parent = this,
                    BackColor = boxBackColor,
                    ForeColor = boxForeColor,
                    Width = input.Width,
                    Top = input.Bottom,
                    Left = input.Left
                };
                lb.Items.AddRange(results.ToArray());
                // Height is the item height times the count plus 5, capped at maxListHeight. With
                // 13-pixel items and 4 matches that gives 57; with 20 matches 265 is cut to 200
                // and the list scrolls.
                lb.Height = Math.Min((lb.GetItemHeight(0) * lb.Items.Count) + 5, this.maxListHeight);
                // The control grows to hold the list, which would otherwise be clipped at the
                // control's bounds.
                Height = (lb.Height + input.Height);
                // Preselecting the first match lets Return or Tab commit it with no arrow key.
                lb.SelectedIndex = 0;
                lb.Click += new EventHandler(itemSelected);
                ResumeLayout();
            }
        }
        private void itemSelected(object sender, EventArgs e)
        {
            // A click commits the highlighted item and closes the list.
            itemChange(lb.SelectedItem);
            closeListBoxes();
        }
        /// <summary>
        /// SET THE SELECTED ITEM AS VALUE AND RAISE itemValueChanged
        /// </summary>
        /// <param name="selectedItem">SELECTED ITEM OF THE LIST BOX</param>
        private void itemChange(object selectedItem)
        {
            Value = selectedItem;
            // Fires only while dynamic is set, after Value has stored the item and shown its text.
            if (itemValueChanged != null && dynamic)
                itemValueChanged(this, selectedItem);
        }
        /// <summary>
        /// CLOSE LISTBOXES
        /// </summary>
        private void closeListBoxes()
        {

            if (lb != null)
            {
                // Removing from Controls before disposing detaches the list, and the height
                // shrinks back to the input alone.
                Controls.Remove(lb);
                lb.Dispose();
                lb = null;
                Height = input.Height;
            }
        }
        private void resetTextValue()
        {
            // The flag is cleared so restoring the text does not reopen the list; with no setval
            // the box is emptied.
            dynamic = false;
            value = setval;
            input.Text = setval != null ? setval.ToString() : "";
            dynamic = true;
        }
        private void input_TextChange(object sender, EventArgs ev)
        {
            if(dynamic)
                getMatchingItems();
        }

        private void input_KeyDown(object sender, KeyEventArgs ev)
        {
            if (ev.KeyCode == Keys.Down)
            {
                // At the last item, or with no list, the key is left to the text box's default
                // handling.
                if (lb != null && lb.SelectedIndex < lb.Items.Count - 1)
                {
                    lb.SelectedIndex++;
                    return;
                }
            }
            else if (ev.KeyCode == Keys.Up)
            {
                if (lb != null && lb.SelectedIndex > 0)
                {
                    lb.SelectedIndex--;
                    return;
                }
            }
            else if (ev.KeyCode == Keys.Return || ev.KeyCode == Keys.Tab)
            {
                if (lb != null)
                {
                    object selectedItem = lb.SelectedItem;
                    if (selectedItem != null)
                    {
                        // Items are compared by their ToString text; if it equals the current
                        // value, only the text is restored and no change event is raised.
                        if (value == null || lb.SelectedItem.ToString() != value.ToString())
                        {
                            itemChange(lb.SelectedItem);
                        }
                        else
                        {
                            resetTextValue();
                        }
                    }
                    else
                    {
                        resetTextValue();
                    }
                    closeListBoxes();
                }
                else {
                    resetTextValue();
                }
                // Shift moves focus backward, the way Shift+Tab usually does; SuppressKeyPress
                // keeps the key from reaching the text box.
                bool forward = !(ev.Modifiers == Keys.Shift);
                Parent.SelectNextControl(this, forward, true, true, true);
                ev.SuppressKeyPress = true;
            }
            else if (ev.KeyCode == Keys.Escape)
            {
                // Escape drops the list and puts back the text of the last assigned value.
                closeListBoxes();
                //BACK TO ORIGINAL VALUE
                resetTextValue();
            }
        }

        private void AutoCompleteBox_Load(object sender, EventArgs e)
        {
            // Panel and input are pinned to the top-left corner; the white panel shows around the
            // colored input.
            panel.Padding = new Padding(0);
            panel.Margin = new Padding(0);
            panel.Top = 0;
            panel.Left = 0;
            panel.Height = input.Height;
            panel.BackColor = Color.White;
            input.Top = panel.Top;
            input.Left = panel.Left + 1;
            input.BackColor = boxBackColor;
            input.ForeColor = boxForeColor;
            input.Margin = new Padding(0);
            input.BorderStyle = BorderStyle.FixedSingle;
        }
        private void AutoCompleteBox_Enter(object sender, EventArgs e)
        {
            // Selecting all text on entry means the first keystroke replaces it.
            input.SelectionStart = 0;
            input.SelectionLength = input.Text.Length;
        }
    }
}
