/*
 * Shows one availability group's replicas and the server's logins and Agent jobs in three
 * check-box grids, and copies the checked logins and jobs to every checked replica other than the
 * source. The constructor reads the three collections from the given server and wraps them in the
 * library's collection types. If any read throws, the button is disabled and the message is shown
 * instead. On a click, the checked rows are gathered, the SQL logins' password hashes are read
 * once from the source, and CopyTo runs for each replica on its own Server, so one replica's
 * failure is reported and the others still go ahead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Smo.Agent;
using RaltaRa.AGSync.Library;

namespace RaltaRa.AGSync
{
    /// <summary>Copies the checked logins and jobs to the checked replicas of a group.</summary>
    public partial class Form2 : Form
    {
        /// <summary>
        /// The source server: the replica list excludes it, and its ConnectionContext answers the
        /// hash query and lends its credentials to the replica connections.
        /// </summary>
        Server _srv;
        AGReplicaCollection _replicas;
        ServerLoginCollection _logins;
        AgentJobCollection _jobs;

        public Form2(string agName, Server srv)
        {
            InitializeComponent();
            _srv = srv;
            this.Text += " - " + agName;
            try
            {
                // A name that matches no group gives null here, and the next member access throws,
                // which ends in the catch below.
                _replicas = new AGReplicaCollection(srv.AvailabilityGroups[agName].AvailabilityReplicas);
                _logins = new ServerLoginCollection(srv.Logins);
                _jobs = new AgentJobCollection(srv.JobServer.Jobs);
            }
            catch (Exception ex)
            {
                btnSynchronize.Enabled = false;
                txtResult.Text = "Cannot read " + agName + ": " + ex.Message;
                // Returning here leaves the grids unbound and the collections null, so the button
                // is disabled before the click handler could use them.
                return;
            }
            Bind(gridReplicas, _replicas, "ServerName", "AvailabilityMode", "FailoverMode", "RollupSynchronizationState");
            Bind(gridLogins, _logins, "LoginName", "LastModified", "IsDisabled");
            Bind(gridJobs, _jobs, "JobName", "JobCategory", "LastModified", "IsDisabled");
        }

        // an IsChecked box, then the properties read-only
        static void Bind(DataGridView grid, object list, params string[] properties)
        {
            // AutoGenerateColumns is off so that only the listed columns appear, and
            // AllowUserToAddRows is off so that no blank new row shows.
            grid.AutoGenerateColumns = grid.AllowUserToAddRows = false;
            // The check box is the only editable column; it is bound to each item's IsChecked,
            // which the click handler filters on.
            grid.Columns.Add(new DataGridViewCheckBoxColumn { DataPropertyName = "IsChecked", HeaderText = "", Width = 30 });
            foreach (string property in properties)
            {
                grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = property, HeaderText = property, ReadOnly = true, Width = 160 });
            }
            grid.DataSource = list;
        }

        private void btnSynchronize_Click(object sender, EventArgs e)
        {
            // The source server is left out even if it is checked, with names compared
            // case-insensitively, so objects are never dropped and recreated on the server they
            // come from.
            List<AGReplica> replicas = _replicas.Where(r => r.IsChecked
                && !String.Equals(r.ServerName, _srv.Name, StringComparison.OrdinalIgnoreCase)).ToList();
            List<ServerLogin> logins = _logins.Where(l => l.IsChecked).ToList();
            List<AgentJob> jobs = _jobs.Where(j => j.IsChecked).ToList();
            // At least one target replica and at least one login or job are needed; otherwise
            // nothing is copied.
            if (replicas.Count == 0 || logins.Count + jobs.Count == 0)
            {
                txtResult.Text = "Check a replica other than " + _srv.Name + " and at least one login or job.";
                return;
            }

            // password hashes of the SQL logins, by name
            Dictionary<string, byte[]> hashes = new Dictionary<string, byte[]>();
            // The hashes are read once on the source for all replicas. Only SQL logins appear in
            // sys.sql_logins, and CopyTo looks them up by login name.
            foreach (DataRow row in _srv.ConnectionContext.ExecuteWithResults("SELECT name, password_hash FROM sys.sql_logins").Tables[0].Rows)
            {
                hashes[(string)row["name"]] = (byte[])row["password_hash"];
            }

            // each replica with the source's credentials
            ServerConnection source = _srv.ConnectionContext;
            txtResult.Clear();
            foreach (AGReplica replica in replicas)
            {
                try
                {
                    // Under Windows authentication the replica is reached as the current Windows
                    // identity; otherwise the source's SQL login name and password are reused for
                    // the replica.
                    CopyTo(source.LoginSecure ? new Server(replica.ServerName)
                        : new Server(new ServerConnection(replica.ServerName, source.Login, source.Password)), logins, jobs, hashes);
                    // The counts are the checked totals and are written only when CopyTo returns
                    // without an exception. If CopyTo fails partway, the objects replaced before
                    // the failure stay replaced and only the error line is shown.
                    txtResult.AppendText(String.Format("{0}: {1} login(s) and {2} job(s) copied.\r\n",
                        replica.ServerName, logins.Count, jobs.Count));
                }
                catch (Exception ex)
                {
                    txtResult.AppendText(replica.ServerName + ": " + ex.Message + "\r\n");
                }
            }
        }

        // replaces the logins and jobs of the same names
        static void CopyTo(Server target, List<ServerLogin> logins, List<AgentJob> jobs, Dictionary<string, byte[]> hashes)
        {
            foreach (ServerLogin item in logins)
            {
                // Any object of the same name is dropped first so that Create does not collide
                // with it. If Create then fails, the target is left without that login.
                Login existing = target.Logins[item.LoginName];
                if (existing != null) existing.Drop();
                Login login = new Login(target, item.LoginName);
                login.LoginType = item.Login.LoginType;
                // Copying the SID keeps database users, which SQL Server maps to logins by SID,
                // attached to the recreated login on every replica.
                login.Sid = item.Login.Sid;
                if (login.LoginType == LoginType.SqlLogin)
                    login.Create(SSMSAddinHelper.HexStr(hashes[item.LoginName]), LoginCreateOptions.IsHashed);
                else
                    login.Create();
            }
            foreach (AgentJob item in jobs)
            {
                Job existing = target.JobServer.Jobs[item.JobName];
                if (existing != null) existing.Drop();
                // The job is rebuilt by running its script batches, in order, on the target's own
                // connection.
                foreach (string batch in item.BaseJob.Script())
                {
                    target.ConnectionContext.ExecuteNonQuery(batch);
                }
            }
        }
    }
}
