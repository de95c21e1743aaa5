/*
 * Overrides the menu strip gradient so both ends use the color named "control", giving a flat,
 * single-color background.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Belsarel.Utilities.Misc
{
    public class CustomProfessionalColors : ProfessionalColorTable
    {
        public override Color MenuStripGradientBegin { [MethodImpl(MethodImplOptions.NoInlining)] get { return Color.FromName("control"); } }

        public override Color MenuStripGradientEnd { [MethodImpl(MethodImplOptions.NoInlining)] get { return Color.FromName("control"); } }
    }
}
