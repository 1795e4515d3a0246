using System.Drawing.Text;
using System.Windows.Forms;

namespace PluginInstallerWinForms
{
    /// <summary>
    /// A Label that paints its text with the given TextRenderingHint.
    /// </summary>
    public class CustomLabel : Label
    {
        public TextRenderingHint TextRenderingHint { get; set; } = TextRenderingHint.SystemDefault;

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.TextRenderingHint = TextRenderingHint;
            base.OnPaint(e);
        }
    }
}
