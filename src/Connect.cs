using System;
using Extensibility;
using EnvDTE;
using EnvDTE80;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Microsoft.SqlServer.Management.SqlStudio.Explorer;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace RaltaRa.AGSync
{
    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
	public class Connect : IDTExtensibility2, IDTCommandTarget
	{
		/// <summary>Implements the constructor for the Add-in object.</summary>
		public Connect()
		{
		}

		DTE2 _applicationObject;
		AddIn _addInInstance;

        private HierarchyObject _agMenu = null;
        /// <summary>
        /// Matches a URN of exactly one table under one database under one server, with each
        /// bracketed name holding no ']'.
        /// </summary>
        private Regex _tableRegex = new Regex(
              @"^Server\[[^\]]*\]/Database\[[^\]]*\]/Table\[[^\]]*\]$");

		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		/// <param term='application'>Root object of the host application.</param>
		/// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param term='addInInst'>Object representing this Add-in.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst,
			ref Array custom)
		{
            _applicationObject = (DTE2)application;
            _addInInstance = (AddIn)addInInst;

            ObjectExplorerService objectExplorer = (ObjectExplorerService)SSMSAddinHelper.ObjectExplorer;
            // Takes the first component of the explorer's container as the ContextService; a
            // different component order there would fail this cast during load.
            ContextService service = (ContextService)objectExplorer.Container.Components[0];
            // Every selection change in Object Explorer runs the handler below, which is where the
            // menu gets attached.
            service.ObjectExplorerContext.CurrentContextChanged +=
                new NodesChangedEventHandler(
                    ObjectExplorerContext_CurrentContextChanged);
		}

        private void ObjectExplorerContext_CurrentContextChanged(
            object sender, NodesChangedEventArgs args)
        {
            // Any failure while reading the node or adding the menu is swallowed, so a selection
            // change never surfaces an error in the host.
            try
            {
                INavigationContext navigationContext =
                    ((INavigationContextProvider)sender).CurrentContext;

                INodeInformation nodeInfo =
                    SSMSAddinHelper.ObjectExplorer.FindNode(
                    navigationContext.Context);
                // Written before the null check below, so a null node throws here and the catch
                // swallows it; the check never runs with null.
                Debug.WriteLine(nodeInfo.UrnPath);

                if (nodeInfo != null)
                {

                    // The menu is attached only once, on the first availability-group node seen;
                    // _agMenu stays set, so later selections add no duplicate entry.
                    if (_agMenu == null && nodeInfo.UrnPath == "Server/AvailabilityGroup")
                    {
                        AGMenuItem menuItem = new AGMenuItem();
                        // The node's IMenuHandler service is cast to HierarchyObject, so the new
                        // item lands in this node's context menu.
                        _agMenu = (HierarchyObject)nodeInfo.GetService(
                            typeof(IMenuHandler));
                        // An empty key is passed; the item shows under its own Text.
                        _agMenu.AddChild(String.Empty, menuItem);
                  
                    }
                }
            }
            catch (Exception)
            {
                // Ignore all exceptions - we did our best
            }
        }

		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
		}

		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref Array custom)
		{
		}

		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref Array custom)
		{
		}

		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref Array custom)
		{
		}
		
		/// <summary>Reports the availability of a command when it is updated.</summary>
		/// <param term='commandName'>The name of the command to determine state for.</param>
		/// <param term='neededText'>Text that is needed for the command.</param>
		/// <param term='status'>The state of the command in the user interface.</param>
		/// <param term='commandText'>Text requested by the neededText parameter.</param>
		/// <seealso class='Exec' />
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			// Only the plain status request is answered; requests for name or status text leave
			// status unchanged.
			if(neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
                if (commandName == "RaltaRa.AGSync.Connect.ShowUI")
                {
                    // ShowUI is reported enabled and supported so the host lets it run.
                    status =
                        vsCommandStatus.vsCommandStatusEnabled |
                        vsCommandStatus.vsCommandStatusSupported;
                }
            }
        }

		/// <summary>Handles the invocation of a command.</summary>
		/// <param term='commandName'>The name of the command to execute.</param>
		/// <param term='executeOption'>Describes how the command should be run.</param>
		/// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
		/// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
		/// <param term='handled'>Informs the caller if the command was handled or not.</param>
		/// <seealso class='Exec' />
		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			// Every other command, or any non-default execution option, leaves handled false for
			// the host to deal with.
			handled = false;
			if(executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
                if (commandName == "RaltaRa.AGSync.Connect.ShowUI")
                {
                    // ShowUI is marked handled but does nothing else.
                    handled = true;
                    return;
                }
            }
        }
    }
}
