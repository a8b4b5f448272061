/*
 * xUnit tests drive the add-in inside a simulated host. Each test starts its own explorer through
 * Host.Start, selects nodes by path and reads the menu items the add-in attached to them. The form
 * tests open Form2 through a group node's menu, tick grid rows and click Synchronize. They then
 * inspect what SqlInstance.All recorded for each server (connections, logins, jobs, batches) and
 * the result text. Other tests cover replica lookup, HexStr, command routing, window lookup and
 * creation, and dialog ownership. Parallel runs are disabled, and tests read process-wide state
 * such as SqlInstance.All and Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Smo.Agent;
using Microsoft.SqlServer.Management.SqlStudio.Explorer;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.CommandContext;
using RaltaRa.AGSync;
using RaltaRa.AGSync.Example;
using RaltaRa.AGSync.Library;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The example host: SQL1 (Windows) is the primary of AG1, with SQL2 (synchronous, a SQL login),
// SQL3 (asynchronous) and SQL4 (unreachable).
public class AddinTests
{
    /// <summary>
    /// Path template whose {0} takes a server name, so String.Format(Group, "SQL2") addresses AG1
    /// under SQL2.
    /// </summary>
    const string Group = "Server[@Name='{0}']/AvailabilityGroup[@Name='AG1']";
    /// <summary>
    /// xUnit builds a new class instance for every test, so each test gets its own explorer over a
    /// fresh TreeView node collection.
    /// </summary>
    readonly ObjectExplorerService _explorer = Host.Start(new TreeView().Nodes);

    /// <summary>
    /// Selects the node first, then returns the Children list of the node's IMenuHandler service,
    /// so the list is read after the selection.
    /// </summary>
    List<ToolsMenuItemBase> Select(string context)
    {
        ObjectExplorerNode node = (ObjectExplorerNode)_explorer.FindNode(context);
        _explorer.Select(node);
        return ((HierarchyObject)node.GetService(typeof(IMenuHandler))).Children;
    }

    // RaltaRa.com > Synchronize Uncontained Objects on the server's group node
    Form2 OpenForm(string server)
    {
        // Single() throws unless the group node carries exactly one item, so opening the form also
        // checks that only one item was attached.
        IWinformsMenuHandler item = (IWinformsMenuHandler)Select(String.Format(Group, server)).Single();
        ((ToolStripMenuItem)item.GetMenuItems().Single()).DropDownItems[0].PerformClick();
        // Last() takes the newest Form2, since forms opened earlier may still be listed in
        // Application.OpenForms.
        return Application.OpenForms.OfType<Form2>().Last();
    }

    [Fact]
    public void LoadedAddinAttachesItsItemOnceToGroupNodesAndNothingElse()
    {
        // The SQL2 group is selected only after the SQL1 lists are taken, and group.Single() runs
        // later, so it also fails if that extra selection added a second item to SQL1's group.
        List<ToolsMenuItemBase> server = Select("Server[@Name='SQL1']"), group = Select(String.Format(Group, "SQL1"));
        Select(String.Format(Group, "SQL2"));

        Assert.IsType<AGMenuItem>(group.Single());
        Assert.Empty(server);
    }

    [Fact]
    public void MenuClickOpensTheFormForTheGroupWithTheNodesCredentials()
    {
        Form2 form = OpenForm("SQL2");
        // Single() requires exactly one connection to SQL2, and it must use the node's SQL login
        // rather than Windows authentication.
        ServerConnection used = SqlInstance.All["SQL2"].Connections.Single();
        Assert.Equal(new object[] { false, "syncadmin", "Secret#2" }, new object[] { used.LoginSecure, used.Login, used.Password });
        Assert.EndsWith("AG1", form.Text);
        Assert.Equal(4, ((DataGridView)form.Controls["gridReplicas"]).Rows.Count);
    }

    [Fact]
    public void SynchronizeCopiesCheckedLoginsAndJobsToCheckedSecondariesAndReportsEachReplica()
    {
        // Every login is ticked but only the job at index 1; replica rows are left in the form's
        // starting state.
        Form2 form = OpenForm("SQL1");
        ((ServerLoginCollection)((DataGridView)form.Controls["gridLogins"]).DataSource).ForEach(l => l.IsChecked = true);
        ((AgentJobCollection)((DataGridView)form.Controls["gridJobs"]).DataSource)[1].IsChecked = true;
        ((Button)form.Controls["btnSynchronize"]).PerformClick();

        SqlInstance sql2 = SqlInstance.All["SQL2"];
        Login app = sql2.Logins["app"], ops = sql2.Logins[@"CONTOSO\ops"];
        Job purge = sql2.Jobs["Purge 'old' history"];
        // The login types, SIDs and password hash on SQL2 must equal the expected arrays byte for
        // byte.
        Assert.Equal(new object[] { LoginType.SqlLogin, new byte[] { 0x5C, 0x3D }, new byte[] { 2, 0, 0xF0, 0x0D }, LoginType.WindowsGroup, new byte[] { 1, 5, 15 } },
            new object[] { app.LoginType, app.Sid, app.PasswordHash, ops.LoginType, ops.Sid });
        // The copied job arrives with this category and disabled, while the unticked "Nightly
        // backup" job is absent.
        Assert.Equal(new object[] { "[Uncategorized (Local)]", false, null }, new object[] { purge.Category, purge.IsEnabled, sql2.Jobs["Nightly backup"] });
        // The connection comes from the SQL1 node, so it uses Windows authentication.
        Assert.True(sql2.Connections.Single().LoginSecure);
        Assert.Empty(SqlInstance.All["SQL3"].Connections);
        Assert.Empty(SqlInstance.All["SQL1"].Batches);
        // The result holds one CRLF-terminated line for each replica that was attempted, and a
        // failed connection gets its own line.
        Assert.Equal("SQL2: 2 login(s) and 1 job(s) copied.\r\nSQL4: Failed to connect to server SQL4.\r\n", form.Controls["txtResult"].Text);
    }

    [Fact]
    public void SynchronizeWithNothingCheckedSaysSoAndChangesNothing()
    {
        Form2 form = OpenForm("SQL1");
        ((Button)form.Controls["btnSynchronize"]).PerformClick();

        Assert.StartsWith("Check a replica other than SQL1", form.Controls["txtResult"].Text);
        Assert.Empty(SqlInstance.All["SQL2"].Connections);
    }

    [Fact]
    public void FormSaysSoWhenTheServerCannotBeReached()
    {
        // When the form is built against an unreachable server, the error appears in the result
        // box and Synchronize is disabled before any click.
        Form2 form = new Form2("AG1", new Server("SQL4"));
        Assert.EndsWith("Failed to connect to server SQL4.", form.Controls["txtResult"].Text);
        Assert.False(form.Controls["btnSynchronize"].Enabled);
    }

    [Fact]
    public void ReplicaIsFoundByServerName()
    {
        // The indexer is keyed by server name, and an unknown name throws KeyNotFoundException
        // instead of returning null.
        AGReplicaCollection replicas = new AGReplicaCollection(new Server("SQL1").AvailabilityGroups["AG1"].AvailabilityReplicas);

        Assert.Equal(AvailabilityReplicaAvailabilityMode.AsynchronousCommit, replicas["SQL3"].AvailabilityMode);
        Assert.Throws<KeyNotFoundException>(() => replicas["SQL9"]);
    }

    [Fact]
    public void HexStrWritesTwoUpperCaseDigitsAByte()
    {
        // "0x" comes first, then two upper-case digits for each byte, so empty input yields only
        // the prefix.
        Assert.Equal("0x1FA0", SSMSAddinHelper.HexStr(new byte[] { 0x1F, 0xA0 }));
        Assert.Equal("0x", SSMSAddinHelper.HexStr(new byte[0]));
    }

    [Fact]
    public void ShowUIIsAnsweredThroughTheCommandTarget()
    {
        IDTCommandTarget target = new Connect();
        string[] commands = { "RaltaRa.AGSync.Connect.ShowUI", "Other.Command" };
        vsCommandStatus[] status = new vsCommandStatus[2];
        // handled starts false for ShowUI and true for the other command, so the assertion shows
        // Exec sets the flag for one and clears it for the other.
        bool[] handled = { false, true };
        object none = null;
        for (int i = 0; i < 2; i++)
        {
            target.QueryStatus(commands[i], vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status[i], ref none);
            target.Exec(commands[i], vsCommandExecOption.vsCommandExecOptionDoDefault, ref none, ref none, ref handled[i]);
        }

        // Only ShowUI reports enabled and supported; the other command's status stays zero.
        Assert.Equal(new[] { vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported, (vsCommandStatus)0 }, status);
        Assert.Equal(new[] { true, false }, handled);
    }

    [Fact]
    public void OpenWindowsAreFoundByCaption()
    {
        // Windows are matched by caption: XEventSessionExplorer returns the window captioned
        // "Extended Events Information", and an unregistered caption gives null.
        Window events = AutomationObject.AddWindow(ServiceCache.ExtensibilityModel, "Extended Events Information", "{B}", null);
        AutomationObject.AddWindow(ServiceCache.ExtensibilityModel, "Object Explorer", "{A}", null);

        Assert.Same(events, SSMSAddinHelper.XEventSessionExplorer);
        Assert.Equal("{A}", SSMSAddinHelper.GetOpenWindow("Object Explorer").ObjectKind);
        Assert.Null(SSMSAddinHelper.GetOpenWindow("Query 1"));
    }

    [Fact]
    public void ToolWindowsAreCreatedDockedAndVisibleForTheCurrentAddin()
    {
        // A second add-in is registered, so the window created by ProgId must still belong to the
        // Connect add-in.
        AutomationObject.AddAddIn(ServiceCache.ExtensibilityModel, "Other.Connect");
        Guid position = new Guid(SSMSAddinHelper.ToolWindowGuids[0]);

        Window byType = SSMSAddinHelper.CreateToolWindow("RaltaRa.AGSync.AGMenuItem", position, "Sync");
        Window byProgId = SSMSAddinHelper.CreateToolWindow(position, "Add-in");

        Assert.Equal(new object[] { "Sync", "{" + position + "}", true, false, "vsWindowTypeDocument" },
            new object[] { byType.Caption, byType.ObjectKind, byType.Visible, byType.IsFloating, byType.Kind });
        Assert.IsType<AGMenuItem>(byType.Object);
        // An unresolvable type name makes CreateToolWindow return null rather than throw.
        Assert.Null(SSMSAddinHelper.CreateToolWindow("RaltaRa.AGSync.Missing", position, "None"));
        Assert.True(byProgId.Visible);
        Assert.IsType<Connect>(byProgId.Object);
    }

    [Fact]
    public void WindowWrapperOwnsADialog()
    {
        using (Form host = new Form())
        using (Form dialog = new Form())
        {
            host.Show();
            // The raw handle wrapped in WindowWrapper resolves back to the host form as the
            // dialog's owner.
            dialog.Show(new WindowWrapper(host.Handle));
            Assert.Same(host, dialog.Owner);
        }
    }
}
