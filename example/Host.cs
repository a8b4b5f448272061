// The example host: Management Studio's part, with the stand-ins in stubs/. It loads the SQL Servers
// of servers.txt and the add-in that its registration file names, and shows Object Explorer.
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using EnvDTE80;
using Extensibility;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.SqlStudio.Explorer;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.CommandContext;

namespace RaltaRa.AGSync.Example
{
    public static class Host
    {
        [STAThread]
        static void Main()
        {
            // Start fills the tree with server and group nodes before the window exists.
            TreeView tree = new TreeView { Dock = DockStyle.Fill };
            ObjectExplorerService explorer = Start(tree.Nodes);
            Form window = new Form { Text = "Object Explorer", Width = 360, Height = 480 };
            // The window joins the application's Windows list under the GUID of
            // ObjectExplorerService, in braces ('B' format), as its ObjectKind.
            // ServiceCache.ExtensibilityModel must already be set at this point, which Start does.
            AutomationObject.AddWindow(ServiceCache.ExtensibilityModel, window.Text, typeof(ObjectExplorerService).GUID.ToString("B"), window);
            // Selecting a node hands its ObjectExplorerNode tag to the explorer, which then raises
            // CurrentContextChanged for any subscriber.
            tree.AfterSelect += (s, e) => explorer.Select((ObjectExplorerNode)e.Node.Tag);
            // a right click selects the node and opens its context menu
            tree.NodeMouseClick += (s, e) =>
            {
                if (e.Button != MouseButtons.Right) return;
                // Setting SelectedNode fires AfterSelect, so the explorer's context is already the
                // clicked node's when the menu is built.
                tree.SelectedNode = e.Node;
                ContextMenuStrip menu = new ContextMenuStrip();
                // A new menu is built on each right click from the items attached to the node
                // type's shared menu; each item supplies its own ToolStripItems.
                foreach (IWinformsMenuHandler item in ((HierarchyObject)((ObjectExplorerNode)e.Node.Tag).GetService(typeof(IMenuHandler))).Children)
                    menu.Items.AddRange(item.GetMenuItems());
                menu.Show(tree, e.Location);
            };
            window.Controls.Add(tree);
            Application.Run(window);
        }

        // Sets up the host's services and servers, loads the add-in as Management Studio does and
        // gives the explorer, with a tree node for each server and group.
        public static ObjectExplorerService Start(TreeNodeCollection tree)
        {
            // The registration file, the add-in assembly and servers.txt are all looked up beside
            // the executable.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            ObjectExplorerService explorer = new ObjectExplorerService();
            ServiceContainer services = new ServiceContainer();
            services.AddService(typeof(IObjectExplorerService), explorer);
            // The service provider and the automation model are set before the add-in is loaded,
            // so OnConnection can already reach both.
            ServiceCache.ServiceProvider = services;
            DTE2 app = ServiceCache.ExtensibilityModel = AutomationObject.CreateApplication();

            XNamespace ns = "http://schemas.microsoft.com/AutomationExtensibility";
            // The registration file is read as XML in the AutomationExtensibility namespace; its
            // Addin element names the class to create and the assembly path, relative to dir.
            XElement addIn = XDocument.Load(Path.Combine(dir, "RaltaRa.AGSync.AddIn")).Root.Element(ns + "Addin");
            string className = (string)addIn.Element(ns + "FullClassName");
            // An empty array is passed by ref as OnConnection's custom argument, along with a
            // startup connect mode and an AddIn entry registered under the class name.
            Array custom = new object[0];
            ((IDTExtensibility2)Assembly.LoadFrom(Path.Combine(dir, (string)addIn.Element(ns + "Assembly"))).CreateInstance(className)).OnConnection(
                app, ext_ConnectMode.ext_cm_Startup, AutomationObject.AddAddIn(app, className), ref custom);

            // Load replaces every in-memory instance before the tree is filled; each server's
            // groups are then looked up by name in SqlInstance.All.
            foreach (SqlConnectionInfo server in SqlInstance.Load(Path.Combine(dir, "servers.txt")))
            {
                // For server SQL1 and group AG1 the contexts are Server[@Name='SQL1'] and
                // Server[@Name='SQL1']/AvailabilityGroup[@Name='AG1'], and the group node's
                // UrnPath is Server/AvailabilityGroup.
                string urn = "Server[@Name='" + server.ServerName + "']";
                TreeNode node = tree.Add(server.ServerName);
                node.Tag = explorer.AddNode(urn, server);
                foreach (AvailabilityGroup group in SqlInstance.All[server.ServerName].AvailabilityGroups)
                    node.Nodes.Add(new TreeNode(group.Name) { Tag = explorer.AddNode(urn + "/AvailabilityGroup[@Name='" + group.Name + "']", server) });
            }
            return explorer;
        }
    }
}
