using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Smo.Agent;
using Microsoft.SqlServer.Management.SqlStudio.Explorer;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.CommandContext;
using RaltaRa.AGSync;
using RaltaRa.AGSync.Library;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The host with the servers of example/servers.txt: SQL1 (Windows) is the primary of AG1, whose
// replicas are SQL2 (synchronous, a SQL login), SQL3 (asynchronous) and SQL4 (unreachable).
public class AddinTests
{
    const string Group = "Server[@Name='{0}']/AvailabilityGroup[@Name='AG1']";
    readonly ObjectExplorerService _explorer = new ObjectExplorerService();
    readonly List<SqlConnectionInfo> _servers = SqlInstance.Load("servers.txt");

    public AddinTests()
    {
        ServiceContainer services = new ServiceContainer();
        services.AddService(typeof(IObjectExplorerService), _explorer);
        ServiceCache.ServiceProvider = services;
        Array custom = new object[0];
        new Connect().OnConnection(null, ext_ConnectMode.ext_cm_Startup, null, ref custom);
    }

    // Selects the server's group node and clicks RaltaRa.com > Synchronize Uncontained Objects.
    Form2 OpenForm(string server)
    {
        ObjectExplorerNode node = _explorer.AddNode(String.Format(Group, server), _servers.Find(s => s.ServerName == server));
        _explorer.Select(node);
        IWinformsMenuHandler item = (IWinformsMenuHandler)((HierarchyObject)node.GetService(typeof(IMenuHandler))).Children.Single();
        ((ToolStripMenuItem)item.GetMenuItems().Single()).DropDownItems[0].PerformClick();
        return Application.OpenForms.OfType<Form2>().Last();
    }

    static T Find<T>(Form form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true).Single();
    }

    [Fact]
    public void SelectingGroupNodesAttachesTheItemOnceAndOtherNodesNothing()
    {
        ObjectExplorerNode server = _explorer.AddNode("Server[@Name='SQL1']", null), group = _explorer.AddNode(String.Format(Group, "SQL1"), null);
        _explorer.Select(server);
        _explorer.Select(group);
        _explorer.Select(_explorer.AddNode(String.Format(Group, "SQL2"), null));

        Assert.IsType<AGMenuItem>(((HierarchyObject)group.GetService(typeof(IMenuHandler))).Children.Single());
        Assert.Empty(((HierarchyObject)server.GetService(typeof(IMenuHandler))).Children);
    }

    [Fact]
    public void MenuClickOpensTheFormForTheGroupWithTheNodesCredentials()
    {
        using (Form2 form = OpenForm("SQL2"))
        {
            ServerConnection used = SqlInstance.Get("SQL2").Connections.Single();
            Assert.Equal(new object[] { false, "syncadmin", "Secret#2" }, new object[] { used.LoginSecure, used.Login, used.Password });
            Assert.EndsWith("AG1", form.Text);
            Assert.Equal(4, Find<DataGridView>(form, "gridReplicas").Rows.Count);
        }
    }

    [Fact]
    public void SynchronizeCopiesCheckedLoginsAndJobsToCheckedSecondariesAndReportsEachReplica()
    {
        using (Form2 form = OpenForm("SQL1"))
        {
            ((ServerLoginCollection)Find<DataGridView>(form, "gridLogins").DataSource).ForEach(l => l.IsChecked = true);
            ((AgentJobCollection)Find<DataGridView>(form, "gridJobs").DataSource)[1].IsChecked = true;
            Find<Button>(form, "btnSynchronize").PerformClick();

            SqlInstance sql2 = SqlInstance.Get("SQL2");
            Login app = sql2.Logins["app"], ops = sql2.Logins[@"CONTOSO\ops"];
            Assert.Equal(new object[] { LoginType.SqlLogin, new byte[] { 0x5C, 0x3D }, new byte[] { 2, 0, 0xF0, 0x0D } }, new object[] { app.LoginType, app.Sid, app.PasswordHash });
            Assert.Equal(new object[] { LoginType.WindowsGroup, new byte[] { 1, 5, 15 } }, new object[] { ops.LoginType, ops.Sid });
            Job purge = sql2.Jobs["Purge 'old' history"];
            Assert.Equal(new object[] { "[Uncategorized (Local)]", false }, new object[] { purge.Category, purge.IsEnabled });
            Assert.Null(sql2.Jobs["Nightly backup"]);
            Assert.True(sql2.Connections.Single().LoginSecure);
            Assert.Empty(SqlInstance.Get("SQL3").Connections);
            Assert.Empty(SqlInstance.Get("SQL1").Batches);
            Assert.Equal("SQL2: 2 login(s) and 1 job(s) copied.\r\nSQL4: Failed to connect to server SQL4.\r\n", Find<TextBox>(form, "txtResult").Text);
        }
    }

    [Fact]
    public void SynchronizeWithNothingCheckedSaysSoAndChangesNothing()
    {
        using (Form2 form = OpenForm("SQL1"))
        {
            Find<Button>(form, "btnSynchronize").PerformClick();

            Assert.StartsWith("Check a replica other than SQL1", Find<TextBox>(form, "txtResult").Text);
            Assert.Empty(SqlInstance.Get("SQL2").Connections);
        }
    }

    [Fact]
    public void FormSaysSoWhenTheServerCannotBeReached()
    {
        using (Form2 form = new Form2("AG1", new Server("SQL4")))
        {
            Assert.EndsWith("Failed to connect to server SQL4.", Find<TextBox>(form, "txtResult").Text);
            Assert.False(Find<Button>(form, "btnSynchronize").Enabled);
        }
    }

    [Fact]
    public void SystemLoginsAreLeftOut()
    {
        Assert.Equal(new[] { "app", @"CONTOSO\ops" }, new ServerLoginCollection(new Server("SQL1").Logins).Select(l => l.LoginName));
    }

    [Fact]
    public void ReplicaIsFoundByServerName()
    {
        AGReplicaCollection replicas = new AGReplicaCollection(new Server("SQL1").AvailabilityGroups["AG1"].AvailabilityReplicas);

        Assert.Equal(AvailabilityReplicaAvailabilityMode.AsynchronousCommit, replicas["SQL3"].AvailabilityMode);
        Assert.Throws<KeyNotFoundException>(() => replicas["SQL9"]);
    }

    [Fact]
    public void HexStrWritesTwoUpperCaseDigitsAByte()
    {
        Assert.Equal("0x1FA0", SSMSAddinHelper.HexStr(new byte[] { 0x1F, 0xA0 }));
        Assert.Equal("0x", SSMSAddinHelper.HexStr(new byte[0]));
    }

    [Fact]
    public void ShowUIIsAnsweredThroughTheCommandTarget()
    {
        IDTCommandTarget target = new Connect();
        vsCommandStatus status = 0, other = 0;
        object text = null;
        bool handled = false, otherHandled = true;
        target.QueryStatus("RaltaRa.AGSync.Connect.ShowUI", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
        target.QueryStatus("Other.Command", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref other, ref text);
        target.Exec("RaltaRa.AGSync.Connect.ShowUI", vsCommandExecOption.vsCommandExecOptionDoDefault, ref text, ref text, ref handled);
        target.Exec("Other.Command", vsCommandExecOption.vsCommandExecOptionDoDefault, ref text, ref text, ref otherHandled);

        Assert.Equal(new object[] { vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported, (vsCommandStatus)0, true, false },
            new object[] { status, other, handled, otherHandled });
    }

    [Fact]
    public void WindowWrapperOwnsADialog()
    {
        using (Form host = new Form())
        using (Form dialog = new Form())
        {
            host.Show();
            dialog.Show(new WindowWrapper(host.Handle));
            Assert.Same(host, dialog.Owner);
        }
    }
}
