// Stand-in for Management Studio's automation model (EnvDTE): a property bag behind each EnvDTE
// interface; members with no value or method answer their type's default.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using EnvDTE;
using EnvDTE80;

namespace Microsoft.SqlServer.Management.UI.VSIntegration
{
    public class AutomationObject : RealProxy
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        readonly Dictionary<string, Func<object[], object>> _methods = new Dictionary<string, Func<object[], object>>();
        readonly List<object> _items = new List<object>();

        AutomationObject(Type type) : base(type) { }

        static AutomationObject Of(object proxy)
        {
            return (AutomationObject)RemotingServices.GetRealProxy(proxy);
        }

        // the host's application object, with no window or add-in yet
        public static DTE2 CreateApplication()
        {
            AutomationObject app = new AutomationObject(typeof(DTE2)), windows = new AutomationObject(typeof(Windows2));
            DTE2 dte = (DTE2)app.GetTransparentProxy();
            app._values["Windows"] = windows.GetTransparentProxy();
            app._values["AddIns"] = new AutomationObject(typeof(AddIns)).GetTransparentProxy();
            // a tool window's control: the named class of the assembly, or the ProgID's class
            windows._methods["CreateToolWindow2"] = a => AddToolWindow(dte, Assembly.LoadFrom((string)a[1]).GetType((string)a[2], true), a);
            // Here the ProgID is read as a .NET type name and resolved to the first match among
            // the assemblies already loaded, unlike EnvDTE's CreateToolWindow, which creates the
            // COM control registered for that ProgID.
            windows._methods["CreateToolWindow"] = a => AddToolWindow(dte,
                AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetType((string)a[1])).First(t => t != null), a);
            return dte;
        }

        // caption, position and control are the last arguments; a new tool window floats
        static Window AddToolWindow(DTE2 app, Type type, object[] a)
        {
            a[a.Length - 1] = Activator.CreateInstance(type);
            Window window = AddWindow(app, (string)a[a.Length - 3], (string)a[a.Length - 2], a[a.Length - 1]);
            window.IsFloating = true;
            return window;
        }

        public static Window AddWindow(DTE2 app, string caption, string objectKind, object control)
        {
            AutomationObject window = new AutomationObject(typeof(Window));
            window._values["Caption"] = caption;
            window._values["ObjectKind"] = objectKind;
            window._values["Object"] = control;
            window._methods["SetKind"] = a => { window._values["Kind"] = a[0].ToString(); return null; };
            Of(app.Windows)._items.Add(window.GetTransparentProxy());
            return (Window)window.GetTransparentProxy();
        }

        public static AddIn AddAddIn(DTE2 app, string progId)
        {
            AutomationObject addIn = new AutomationObject(typeof(AddIn));
            addIn._values["ProgID"] = progId;
            Of(app.AddIns)._items.Add(addIn.GetTransparentProxy());
            return (AddIn)addIn.GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            string name = call.MethodName;
            object[] args = call.Args;
            Type type = ((MethodInfo)call.MethodBase).ReturnType;
            object result = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            if (_methods.ContainsKey(name)) result = _methods[name](args);
            else if (name == "GetEnumerator") result = _items.GetEnumerator();
            else if (name.StartsWith("set_")) _values[name.Substring(4)] = args[0];
            else if (name.StartsWith("get_") && _values.ContainsKey(name.Substring(4))) result = _values[name.Substring(4)];
            return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
        }
    }
}
