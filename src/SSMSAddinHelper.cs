/*
 * Static helpers that let the add-in reach SQL Server Management Studio through its DTE automation
 * model and service provider. Window lookups scan ServiceCache.ExtensibilityModel.Windows for a
 * matching caption. ObjectExplorerSelectedNode asks the Object Explorer service for the current
 * selection, and both CreateToolWindow overloads host new tool windows under the add-in that
 * CurrentAddin finds by ProgID. HexStr formats bytes as a 0x-prefixed literal, and WindowWrapper
 * turns a raw handle into an IWin32Window for WinForms calls that need an owner.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.SqlStudio.Explorer;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using System;
using System.Windows.Forms;
using RaltaRa.AGSync.Library;

namespace RaltaRa.AGSync
{
    public class SSMSAddinHelper
    {
        public static string HexStr(byte[] bytes)
        {
            // The array holds two characters per byte plus the "0x" prefix, so an empty array
            // gives just "0x".
            char[] chars = new char[bytes.Length * 2 + 2];
            chars[0] = '0';
            chars[1] = 'x';
            byte b;
            int i = 0;
            int position = 2;
            // The loop advances position once here and once in the body, so each byte fills two slots.
            for(; i < bytes.Length; i++, position++)
            {
                b = (byte)(bytes[i] >> 4);
                // Nibbles 0–9 add 0x30 to reach '0'–'9', and nibbles 10–15 add 0x37 to reach
                // 'A'–'F'. For byte 0xAB, 10 becomes 'A' and 11 becomes 'B', giving "0xAB".
                chars[position] = (char)((b > 9) ? (b + 0x37) : (b + 0x30));
                b = (byte)(bytes[i] & 0xf);
                position++;
                chars[position] = (char)((b > 9) ? (b + 0x37) : (b + 0x30));
            }
            return new string(chars);
        }

        public static readonly string[] ToolWindowGuids = new string[]
                {
                    "0A53E064-1D90-4253-ABA0-021E3C5A7E22",
                    "DD5663C7-F4C2-4FBB-8BCE-6A1A2B89A7E8",
                    "3F5585EA-9BE6-45B8-9E93-3198B270B77D",
                    "3EA9E90F-6781-4BF7-8260-3D34D6FBBBC7",
                    "E4AC6390-E902-4C58-9D71-ACF617A2C0D3",
                    "A9BF53D0-3760-4776-BE93-BD982BF6505C",
                    "38FB1A23-F087-4AE4-B755-EDE6604D63F6",
                    "555DBB56-95B6-467E-BB9E-7A073FA8B053",
                    "88B038A2-0DC2-4D6C-B469-11DFED9E14CA",
                    "4A2F79A3-EB61-449F-9EDD-5E58C0349B3D",
                };

        public static EnvDTE.Window XEventSessionExplorer
        {
            get
            {
                foreach (EnvDTE.Window item in ServiceCache.ExtensibilityModel.Windows)
                {
                    // Returns the first window whose caption matches exactly, or null if no such
                    // window is open.
                    if (item.Caption == "Extended Events Information") return item;
                }
                return null;
            }
        }

        public static IObjectExplorerService ObjectExplorer
        {
            get
            {
                IServiceProvider serviceProvider = ServiceCache.ServiceProvider;
                return (IObjectExplorerService)serviceProvider.GetService(typeof(IObjectExplorerService));
            }
        }

        public static INodeInformation ObjectExplorerSelectedNode
        {
            get
            {
                int count;
                INodeInformation[] nodes;
                // Only the first selected node is returned, and the result is null when nothing is
                // selected.
                ObjectExplorer.GetSelectedNodes(out count, out nodes);
                if (count > 0)
                {
                    return nodes[0];
                }
                return null;
            }
        }

        public static EnvDTE.Window GetOpenWindow(string name)
        {
            foreach (EnvDTE.Window item in ServiceCache.ExtensibilityModel.Windows)
            {
                if (item.Caption == name) return item;
                // Each window passed over before a match has its caption and kind written to debug
                // output.
                System.Diagnostics.Debug.WriteLine(String.Format("{0} - {1}", item.Caption, item.ObjectKind));
            }
            return null;
        }

        public static EnvDTE.Window CreateToolWindow(string typeName, Guid uiTypeGuid, string caption)
        {
            // If Windows2 is not supported, no window is created and null is returned.
            EnvDTE80.Windows2 win2 = ServiceCache.ExtensibilityModel.Windows as EnvDTE80.Windows2;

            if (win2 != null)
            {
                EnvDTE.Window win;
                object controlObject = ServiceCache.ExtensibilityModel.ActiveDocument;
                try
                {
                     // The control type typeName is loaded from this assembly's file and hosted
                     // under the add-in returned by CurrentAddin.
                     win = win2.CreateToolWindow2(CurrentAddin, System.Reflection.Assembly.GetExecutingAssembly().Location,
                        typeName, caption, '{' + uiTypeGuid.ToString() + '}', ref controlObject);
                    win.Visible = true;
                    win.IsFloating = false;
                    // The new window is made visible, docked, and turned into a document-style
                    // window.
                    win.SetKind(vsWindowType.vsWindowTypeDocument);
                    return win;
                }
                catch (Exception)
                {
                }

            }
            // Any exception thrown during creation is caught, so a failed creation also returns
            // null here.
            return null;
        }

        public static EnvDTE.Window CreateToolWindow(Guid uiTypeGuid, string caption)
        {
            EnvDTE80.Windows2 win2 = ServiceCache.ExtensibilityModel.Windows as EnvDTE80.Windows2;

            if (win2 != null)
            {
                AddIn addin = CurrentAddin;
                Window win;
                object missingObject = ServiceCache.ExtensibilityModel.ActiveDocument;
                // Unlike the other overload, this one uses the add-in's ProgID and lets exceptions
                // propagate. If CurrentAddin finds no add-in, reading ProgID throws
                // NullReferenceException.
                win = win2.CreateToolWindow(addin, addin.ProgID, caption, '{' + uiTypeGuid.ToString() + '}',
                    ref missingObject);
                win.Visible = true;
                return win;
            }
            return null;
        }

        public static AddIn CurrentAddin
        {
            get
            {
                foreach (AddIn addin in ServiceCache.ExtensibilityModel.AddIns)
                {
                    // Matches the ProgID exactly, and returns null when no loaded add-in has it.
                    if (addin.ProgID == "RaltaRa.AGSync.Connect")
                    {
                        return addin;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Adapts a native window handle to IWin32Window so it can act as the owner of WinForms
    /// dialogs.
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
