using System.Windows.Forms;

namespace Belsarel.Controls
{
    /// <summary>
    /// The text box inside AutoCompleteBox. Tab, Enter, Escape and the arrows are input keys here,
    /// so they reach the box's KeyDown handler instead of moving focus or closing a dialog.
    /// </summary>
    internal class SubTextBox : TextBox
    {
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Tab:
                case Keys.Return:
                case Keys.Escape:
                case Keys.Up:
                case Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }
    }
}
