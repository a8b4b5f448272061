/*
 * Adds an entry to the Object Explorer context menu. GetMenuItems builds a submenu holding one
 * item. Clicking that item opens an SMO Server for the selected node's connection and shows Form2
 * with the node name and that server.
 */
using System;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.CommandContext;
using Microsoft.SqlServer.Management.Smo;
using System.Resources;
using Microsoft.SqlServer.Management.Common;

namespace RaltaRa.AGSync
{
    class AGMenuItem : ToolsMenuItemBase, IWinformsMenuHandler
    {
        public AGMenuItem()
        {
            this.Text = "Synchronize Uncontained Objects";
        }

        protected override void Invoke()
        {
            // not used but must be implemented
        }

        public override object Clone()
        {
            return new AGMenuItem();
        }

        public ToolStripItem[] GetMenuItems()
        {
            var ts = new ToolStripMenuItem("RaltaRa.com");
            var si = new ToolStripMenuItem("Synchronize Uncontained Objects");
            si.Tag = false;
            si.Click += new EventHandler(menu_Click);
            ts.DropDownItems.Add(si);

            // The array holds only the top-level item, and the clickable entry sits in its
            // drop-down.
            return new ToolStripItem[1] { ts };
        }

        // entry point to menu item
        private void menu_Click(object sender, EventArgs e)
        {
            Server srv;
            // Windows authentication needs only the server name, so the Server is built from it
            // directly. Otherwise the node's SQL login name and password go into an explicit
            // ServerConnection.
            if (SSMSAddinHelper.ObjectExplorerSelectedNode.Connection.UseIntegratedSecurity)
            {
                // create connection
                srv = new Server(SSMSAddinHelper.ObjectExplorerSelectedNode.Connection.ServerName);
            }
            else
            {
                // create connection based on SQL login info
                ServerConnection sc = new ServerConnection(
                    SSMSAddinHelper.ObjectExplorerSelectedNode.Connection.ServerName
                    , SSMSAddinHelper.ObjectExplorerSelectedNode.Connection.UserName
                    , SSMSAddinHelper.ObjectExplorerSelectedNode.Connection.Password);
                srv = new Server(sc);
            }

            Form2 form = new Form2(SSMSAddinHelper.ObjectExplorerSelectedNode.Name, srv);

            // Show is non-modal, so the click handler returns while the form stays open.
            form.Show();
        }
    }
}
