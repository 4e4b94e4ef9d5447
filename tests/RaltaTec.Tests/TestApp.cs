using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using GingerCore;
using GingerCore.Config;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RaltaTec.Tests
{
    // Builds the program's GingerAppManager from a configuration XML (as the file project loader reads it)
    // with a temporary home folder; messages the program sends are collected.
    public static class TestApp
    {
        // The application window manager (GingerWinForms) stands in as a user who confirms every question:
        // bool members answer true, the others their type's default; calls are recorded.
        // File dialogs (out string) answer from Files (tests using it share the collection "file dialog answers").
        public class ConfirmingUi : System.Runtime.Remoting.Proxies.RealProxy
        {
            public static readonly Queue<string> Files = new Queue<string>();
            public readonly List<string> Calls = new List<string>();
            public ConfirmingUi() : base(typeof(IVisualElementManager)) { }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                Type ret = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                Calls.Add(call.MethodName);
                object value = ret == typeof(bool) ? true : ret.IsValueType && ret != typeof(void) ? Activator.CreateInstance(ret) : null;
                object[] args = call.Args;
                System.Reflection.ParameterInfo[] ps = call.MethodBase.GetParameters();
                for (int i = 0; i < ps.Length; i++)
                    if (ps[i].IsOut && ps[i].ParameterType == typeof(string).MakeByRefType())
                        args[i] = Files.Dequeue();
                return new System.Runtime.Remoting.Messaging.ReturnMessage(value, args, args.Length, call.LogicalCallContext, call);
            }
        }

        public static string Props(params string[] nameValues)
        {
            StringBuilder sb = new StringBuilder("<Properties>");
            for (int i = 0; i < nameValues.Length; i += 2)
                sb.Append('<').Append(nameValues[i]).Append('>').Append(SecurityElement.Escape(nameValues[i + 1])).Append("</").Append(nameValues[i]).Append('>');
            return SecurityElement.Escape(sb.Append("</Properties>").ToString());
        }

        public static GingerAppManager Load(string home, string configItems, List<string> messages = null)
        {
            GingerAppManager app = new GingerAppManager();
            ConfigurationLoaderFileProject loader = new ConfigurationLoaderFileProject();
            loader.SetAppManager(app, new ConfigSourceItem());
            Assert.True(loader.Load(Encoding.UTF8.GetBytes("<Configuration>" + configItems + "</Configuration>")));
            Directory.CreateDirectory(home);
            app.SetHomePath(home);
            app.VisualComponentsManager = (IVisualElementManager)new ConfirmingUi().GetTransparentProxy();
            if (messages != null)
                app.MessageOccured += (s, e) => messages.Add(e.Message);
            return app;
        }

        // every home folder of a run lies under one temporary folder, removed when the run ends
        static readonly string Root = Path.Combine(Path.GetTempPath(), "rt_" + Guid.NewGuid().ToString("N"));
        static TestApp()
        {
            EventHandler remove = (s, e) => { try { Directory.Delete(Root, true); } catch (IOException) { } };
            AppDomain.CurrentDomain.ProcessExit += remove;
            AppDomain.CurrentDomain.DomainUnload += remove;
        }

        public static string NewHome()
        {
            return Path.Combine(Root, Guid.NewGuid().ToString("N"));
        }
    }
}
