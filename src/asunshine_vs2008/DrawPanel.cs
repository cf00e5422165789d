/*
 * A panel with double buffering and a transparent background, to reduce flicker when drawn on.
 */
using System.Windows.Forms;
using System.Drawing;

namespace asunshine_vs2008
{
    class DrawPanel : Panel
    {
        public DrawPanel() {
            this.DoubleBuffered = true;
            this.BackColor = Color.Transparent;
        }
    }
}
