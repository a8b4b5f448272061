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
            this.lblReplicas = new Label();
            this.gridReplicas = new DataGridView();
            this.lblLogins = new Label();
            this.gridLogins = new DataGridView();
            this.lblJobs = new Label();
            this.gridJobs = new DataGridView();
            this.btnSynchronize = new Button();
            this.txtResult = new TextBox();
            this.SuspendLayout();
            this.lblReplicas.AutoSize = true;
            this.lblReplicas.Location = new Point(12, 9);
            this.lblReplicas.Text = "Replicas";
            this.gridReplicas.AllowUserToAddRows = false;
            this.gridReplicas.Location = new Point(12, 28);
            this.gridReplicas.Name = "gridReplicas";
            this.gridReplicas.Size = new Size(736, 110);
            this.gridReplicas.CurrentCellDirtyStateChanged += new System.EventHandler(this.grid_CurrentCellDirtyStateChanged);
            this.lblLogins.AutoSize = true;
            this.lblLogins.Location = new Point(12, 146);
            this.lblLogins.Text = "Logins";
            this.gridLogins.AllowUserToAddRows = false;
            this.gridLogins.Location = new Point(12, 165);
            this.gridLogins.Name = "gridLogins";
            this.gridLogins.Size = new Size(736, 150);
            this.gridLogins.CurrentCellDirtyStateChanged += new System.EventHandler(this.grid_CurrentCellDirtyStateChanged);
            this.lblJobs.AutoSize = true;
            this.lblJobs.Location = new Point(12, 323);
            this.lblJobs.Text = "SQL Agent jobs";
            this.gridJobs.AllowUserToAddRows = false;
            this.gridJobs.Location = new Point(12, 342);
            this.gridJobs.Name = "gridJobs";
            this.gridJobs.Size = new Size(736, 150);
            this.gridJobs.CurrentCellDirtyStateChanged += new System.EventHandler(this.grid_CurrentCellDirtyStateChanged);
            this.btnSynchronize.Location = new Point(12, 500);
            this.btnSynchronize.Name = "btnSynchronize";
            this.btnSynchronize.Size = new Size(110, 25);
            this.btnSynchronize.Text = "Synchronize";
            this.btnSynchronize.Click += new System.EventHandler(this.btnSynchronize_Click);
            this.txtResult.Location = new Point(12, 531);
            this.txtResult.Multiline = true;
            this.txtResult.Name = "txtResult";
            this.txtResult.ReadOnly = true;
            this.txtResult.ScrollBars = ScrollBars.Vertical;
            this.txtResult.Size = new Size(736, 80);
            this.ClientSize = new Size(760, 620);
            this.Controls.Add(this.lblReplicas);
            this.Controls.Add(this.gridReplicas);
            this.Controls.Add(this.lblLogins);
            this.Controls.Add(this.gridLogins);
            this.Controls.Add(this.lblJobs);
            this.Controls.Add(this.gridJobs);
            this.Controls.Add(this.btnSynchronize);
            this.Controls.Add(this.txtResult);
            this.Name = "Form2";
            this.Text = "Synchronize Uncontained Objects";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private Label lblReplicas;
        private DataGridView gridReplicas;
        private Label lblLogins;
        private DataGridView gridLogins;
        private Label lblJobs;
        private DataGridView gridJobs;
        private Button btnSynchronize;
        private TextBox txtResult;
    }
}
