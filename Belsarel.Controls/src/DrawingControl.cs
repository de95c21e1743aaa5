using System.Windows.Forms;

namespace Belsarel.Controls
{
    /// <summary>
    /// Holds back a control's layout and repainting while it is rebuilt, then lays it out and
    /// repaints it once.
    /// </summary>
    public static class DrawingControl
    {
        public static void SuspendDrawing(Control control)
        {
            control.SuspendLayout();
        }

        public static void ResumeDrawing(Control control)
        {
            control.ResumeLayout();
            control.Invalidate(true);
        }
    }
}
