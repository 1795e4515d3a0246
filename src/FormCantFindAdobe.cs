/*
 * Builds a fixed-size dialog in code, with a wrapping message label above an auto-sized link
 * label; both fields are public, so the caller sets their text.
 */
using System.Windows.Forms;

namespace PluginInstallerWinForms
{
    /// <summary>
    /// Shown when no install of the host is found: the message, and the support address under it.
    /// </summary>
    public class FormCantFindAdobe : Form
    {
        public System.Windows.Forms.Label LabelCantFind;
        public System.Windows.Forms.LinkLabel LinkLabelMail;

        public FormCantFindAdobe()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.LabelCantFind = new System.Windows.Forms.Label();
            this.LinkLabelMail = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // LabelCantFind
            // 
            this.LabelCantFind.Location = new System.Drawing.Point(12, 15);
            this.LabelCantFind.Name = "LabelCantFind";
            this.LabelCantFind.Size = new System.Drawing.Size(380, 60);
            this.LabelCantFind.TabIndex = 0;
            this.LabelCantFind.Text = "Can't find";
            // 
            // LinkLabelMail
            // 
            this.LinkLabelMail.AutoSize = true;
            this.LinkLabelMail.Location = new System.Drawing.Point(12, 85);
            this.LinkLabelMail.Name = "LinkLabelMail";
            this.LinkLabelMail.Size = new System.Drawing.Size(0, 13);
            this.LinkLabelMail.TabIndex = 1;
            // 
            // FormCantFindAdobe
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(404, 115);
            this.Controls.Add(this.LabelCantFind);
            this.Controls.Add(this.LinkLabelMail);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormCantFindAdobe";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Installation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
