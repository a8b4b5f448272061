using System.Drawing;
using System.Windows.Forms;

namespace RaltaRa.AGSync
{
    partial class Form2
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.gridReplicas = new DataGridView();
            this.gridLogins = new DataGridView();
            this.gridJobs = new DataGridView();
            this.btnSynchronize = new Button();
            this.txtResult = new TextBox();
            this.SuspendLayout();
            this.gridReplicas.Location = new Point(12, 12);
            this.gridReplicas.Name = "gridReplicas";
            this.gridReplicas.Size = new Size(736, 120);
            this.gridLogins.Location = new Point(12, 140);
            this.gridLogins.Name = "gridLogins";
            this.gridLogins.Size = new Size(736, 150);
            this.gridJobs.Location = new Point(12, 300);
            this.gridJobs.Name = "gridJobs";
            this.gridJobs.Size = new Size(736, 150);
            this.btnSynchronize.Location = new Point(12, 460);
            this.btnSynchronize.Name = "btnSynchronize";
            this.btnSynchronize.Size = new Size(110, 25);
            this.btnSynchronize.Text = "Synchronize";
            this.btnSynchronize.Click += new System.EventHandler(this.btnSynchronize_Click);
            this.txtResult.Location = new Point(12, 491);
            this.txtResult.Multiline = true;
            this.txtResult.Name = "txtResult";
            this.txtResult.ReadOnly = true;
            this.txtResult.ScrollBars = ScrollBars.Vertical;
            this.txtResult.Size = new Size(736, 80);
            this.ClientSize = new Size(760, 580);
            this.Controls.Add(this.gridReplicas);
            this.Controls.Add(this.gridLogins);
            this.Controls.Add(this.gridJobs);
            this.Controls.Add(this.btnSynchronize);
            this.Controls.Add(this.txtResult);
            this.Name = "Form2";
            this.Text = "Synchronize Uncontained Objects";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private DataGridView gridReplicas;
        private DataGridView gridLogins;
        private DataGridView gridJobs;
        private Button btnSynchronize;
        private TextBox txtResult;
    }
}
