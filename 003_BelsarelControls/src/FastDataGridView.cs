using System.Windows.Forms;

namespace Belsarel.Controls
{
    /// <summary>
    /// Double buffered grid to reduce flicker while both grids repaint together.
    /// </summary>
    public class FastDataGridView : DataGridView
    {
        public FastDataGridView()
            : base()
        {
            this.DoubleBuffered = true; 
        }
    }
}
