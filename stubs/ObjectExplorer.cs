// Stand-in for Management Studio's Object Explorer and service cache: selecting a node raises
// CurrentContextChanged; each node type (UrnPath) has one context menu, shared by its nodes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EnvDTE80;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.CommandContext;

namespace Microsoft.SqlServer.Management.UI.VSIntegration
{
    public static class ServiceCache
    {
        public static IServiceProvider ServiceProvider { get; set; }
        public static DTE2 ExtensibilityModel { get; set; }
    }
}

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
    public interface IObjectExplorerService
    {
        INodeInformation FindNode(string context);
        void GetSelectedNodes(out int arraySize, out INodeInformation[] nodes);
    }

    public interface INodeInformation : IServiceProvider
    {
        string Name { get; }
        string UrnPath { get; }
        SqlConnectionInfo Connection { get; }
    }

    public interface IMenuHandler { }

    public interface IWinformsMenuHandler
    {
        ToolStripItem[] GetMenuItems();
    }

    public abstract class ToolsMenuItemBase
    {
        public string Text { get; set; }
        protected abstract void Invoke();
        public abstract object Clone();
    }

    // a node type's context menu
    public class HierarchyObject : IMenuHandler
    {
        public readonly List<ToolsMenuItemBase> Children = new List<ToolsMenuItemBase>();

        public void AddChild(string key, ToolsMenuItemBase child)
        {
            Children.Add(child);
        }
    }

    public interface INavigationContext
    {
        string Context { get; }
    }

    public interface INavigationContextProvider
    {
        INavigationContext CurrentContext { get; }
        event NodesChangedEventHandler CurrentContextChanged;
    }

    public delegate void NodesChangedEventHandler(object sender, NodesChangedEventArgs args);

    public class NodesChangedEventArgs : EventArgs { }
}

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer.CommandContext
{
    // A node, known by its context, a URN such as Server[@Name='SQL1']/AvailabilityGroup[@Name='AG1'].
    public class ObjectExplorerNode : INodeInformation
    {
        const string NamePart = @"\[@Name='([^']*)'\]";
        internal Dictionary<string, HierarchyObject> Menus;

        public string Context { get; internal set; }
        public SqlConnectionInfo Connection { get; internal set; }
        public string UrnPath { get { return Regex.Replace(Context, NamePart, ""); } }
        public string Name { get { return Regex.Match(Context, NamePart + "$").Groups[1].Value; } }

        public object GetService(Type serviceType)
        {
            if (serviceType != typeof(IMenuHandler)) return null;
            if (!Menus.ContainsKey(UrnPath)) Menus[UrnPath] = new HierarchyObject();
            return Menus[UrnPath];
        }
    }

    // The explorer's selection: its context is the selected node's.
    public class NavigationContextProvider : INavigationContextProvider, INavigationContext
    {
        public INavigationContext CurrentContext { get { return this; } }
        public string Context { get; private set; }
        public event NodesChangedEventHandler CurrentContextChanged;

        internal void Change(string context)
        {
            Context = context;
            if (CurrentContextChanged != null) CurrentContextChanged(this, new NodesChangedEventArgs());
        }
    }
}

namespace Microsoft.SqlServer.Management.SqlStudio.Explorer
{
    public class ContextService : Component
    {
        public readonly NavigationContextProvider ObjectExplorerContext = new NavigationContextProvider();
    }

    public class ObjectExplorerService : IObjectExplorerService
    {
        readonly List<ObjectExplorerNode> _nodes = new List<ObjectExplorerNode>();
        readonly Dictionary<string, HierarchyObject> _menus = new Dictionary<string, HierarchyObject>();
        readonly ContextService _contextService = new ContextService();
        ObjectExplorerNode _selected;
        public readonly Container Container = new Container();

        public ObjectExplorerService()
        {
            Container.Add(_contextService);
        }

        public ObjectExplorerNode AddNode(string context, SqlConnectionInfo connection)
        {
            ObjectExplorerNode node = new ObjectExplorerNode { Context = context, Connection = connection, Menus = _menus };
            _nodes.Add(node);
            return node;
        }

        // Selects the node as a click in the tree does.
        public void Select(ObjectExplorerNode node)
        {
            _selected = node;
            _contextService.ObjectExplorerContext.Change(node.Context);
        }

        public INodeInformation FindNode(string context)
        {
            return _nodes.Find(n => n.Context == context);
        }

        public void GetSelectedNodes(out int arraySize, out INodeInformation[] nodes)
        {
            nodes = _selected == null ? new INodeInformation[0] : new INodeInformation[] { _selected };
            arraySize = nodes.Length;
        }
    }
}
