using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using BriroVan.Integration.Agent.UI;
using Newtonsoft.Json.Linq;

namespace BriroVan.Tests
{
    /// <summary>
    /// Runs the Integration Agent as its Program starts it, in a new application domain of the
    /// test process: fresh static state (the agent, the settings manager, the cultures) and the
    /// agent's configuration file with the test's settings. The test body (a lambda that captures
    /// nothing; values go in with Set and come back with Get) runs in that domain and works the
    /// windows on the program's UI thread.
    /// </summary>
    internal static class AgentDomain
    {
        private static Thread program;
        private static MainForm window;

        public static void Run(CrossAppDomainDelegate body, IDictionary<string, object> data = null, params string[] settings)
        {
            string folder = TestPrograms.NewFolder();
            string config = Path.Combine(folder, "agent.config");
            XDocument document = XDocument.Load(Path.Combine(TestPrograms.BinFolder, "BriroVan.Integration.Agent.exe.config"));
            foreach (string setting in settings)
            {
                string[] pair = setting.Split(new[] { '=' }, 2);
                document.Descendants("add").Single(a => (string)a.Attribute("key") == pair[0]).SetAttributeValue("value", pair[1]);
            }
            document.Save(config);
            AppDomain domain = AppDomain.CreateDomain("agent", null, new AppDomainSetup { ApplicationBase = TestPrograms.BinFolder, ConfigurationFile = config });
            try
            {
                foreach (KeyValuePair<string, object> item in data ?? new Dictionary<string, object>())
                {
                    domain.SetData(item.Key, item.Value);
                }
                var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
                string failure = runner.Run(body);
                if (failure != null)
                {
                    throw new Exception(failure);
                }
            }
            finally
            {
                // A domain whose window thread still runs cannot be unloaded under Mono: it is left.
                if (!(bool)domain.GetData("running"))
                {
                    AppDomain.Unload(domain);
                }
                Directory.Delete(folder, true);
            }
        }

        public static T Get<T>(string name) => (T)AppDomain.CurrentDomain.GetData(name);

        /// <summary>
        /// Starts Program.Main with these arguments on its own UI thread, and waits until its
        /// window has started the agent (the window is the agent's log handler; it may be hidden).
        /// </summary>
        public static void Start(params string[] args)
        {
            program = new Thread(() => typeof(BriroVan.Integration.Agent.Program).Assembly.EntryPoint.Invoke(null, new object[] { args }));
            program.SetApartmentState(ApartmentState.STA);
            program.Start();
            FieldInfo logEvent = typeof(Agent).GetField("LogEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            if (!TestPrograms.WaitFor(() => Agent.GetAgent() != null && (window = (logEvent.GetValue(Agent.GetAgent()) as Delegate)?.Target as MainForm) != null))
            {
                throw new TimeoutException("The agent's window did not start it");
            }
        }

        /// <summary>Waits for the program to end.</summary>
        public static bool Ended(int timeoutMs = 15000) => program.Join(timeoutMs);

        /// <summary>The program's window, also while it is hidden (hidden forms are not in OpenForms).</summary>
        public static MainForm Window => window;

        /// <summary>Waits for an open form of this type and returns it.</summary>
        public static T Find<T>(int timeoutMs = 20000) where T : Form
        {
            T found = null;
            if (!TestPrograms.WaitFor(() => (found = OpenForm<T>()) != null, timeoutMs))
            {
                throw new TimeoutException("No " + typeof(T).Name + " is open");
            }
            return found;
        }

        public static T OpenForm<T>() where T : Form
        {
            try
            {
                return Application.OpenForms.Cast<Form>().OfType<T>().FirstOrDefault(f => f.IsHandleCreated);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>Runs on the window's thread and returns the result.</summary>
        public static T Ui<T>(Func<T> func) => (T)Wait(Window.BeginInvoke(func));

        public static void Ui(Action action) => Wait(Window.BeginInvoke(action));

        /// <summary>
        /// Mono loses a call posted to a window while the window makes its handle anew (as it does
        /// when it hides itself to the tray): such a call fails here instead of waiting forever.
        /// </summary>
        private static object Wait(IAsyncResult call)
        {
            if (!call.AsyncWaitHandle.WaitOne(15000))
            {
                throw new TimeoutException("The window did not run the call");
            }
            return Window.EndInvoke(call);
        }

        /// <summary>
        /// Clicks a menu or tool strip item of a form without waiting, as a dialog it opens keeps
        /// the click from returning.
        /// </summary>
        public static void Click(string itemName, Form form = null)
        {
            form = form ?? Window;
            form.BeginInvoke(new Action(() => Items(form).Single(i => i.Name == itemName).PerformClick()));
        }

        public static void ClickButton(Form form, string text)
        {
            form.BeginInvoke(new Action(() => Controls(form).OfType<Button>().First(b => b.Text.Replace("&", "") == text || b.Name == text).PerformClick()));
        }

        public static IEnumerable<ToolStripItem> Items(Form form)
        {
            IEnumerable<ToolStripItem> All(ToolStripItemCollection items) => items.Cast<ToolStripItem>().SelectMany(i => new[] { i }.Concat(i is ToolStripDropDownItem d ? All(d.DropDownItems) : Enumerable.Empty<ToolStripItem>()));
            return Controls(form).OfType<ToolStrip>().SelectMany(s => All(s.Items));
        }

        public static IEnumerable<Control> Controls(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

        public static T Control<T>(Form form, string name) where T : Control => (T)Controls(form).Single(c => c.Name == name);

        /// <summary>A private field of the window, such as its tray icon.</summary>
        public static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>The texts of a list box or of the first column of each list view row, read on the UI thread.</summary>
        public static string[] Lines(string listName)
        {
            return Ui(() =>
            {
                Control list = Control<Control>(Window, listName);
                return list is ListView view
                    ? view.Items.Cast<ListViewItem>().Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray()
                    : ((ListBox)list).Items.Cast<object>().Select(o => o.ToString()).ToArray();
            });
        }

        public static bool WaitForLine(string listName, string text, int timeoutMs = 20000)
        {
            return TestPrograms.WaitFor(() => Lines(listName).Any(l => l.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0), timeoutMs);
        }

        /// <summary>Answers Mono's message box (a form of its own) with one of its buttons.</summary>
        public static string AnswerMessageBox(string button)
        {
            Form box = null;
            TestPrograms.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null);
            if (box == null)
            {
                throw new TimeoutException("No message box is open");
            }
            string text = (string)box.Invoke(new Func<string>(() => string.Join(" ", Controls(box).Select(c => c.Text)) + " " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box)));
            ClickButton(box, button);
            return text;
        }

        /// <summary>Exits through File > Exit and waits for the program to end.</summary>
        public static void Exit()
        {
            Click("exitToolStripMenuItem");
            if (!Ended())
            {
                throw new TimeoutException("The program did not end");
            }
        }

        /// <summary>
        /// Calls the stand-in server's control endpoint (data "server" is its base address) from
        /// inside the agent's domain, e.g. Server("control/state") or Server("control/signout", "{}").
        /// </summary>
        public static JObject Server(string path, string json = null)
        {
            using (var client = new WebClient { Proxy = null })
            {
                string reply = json == null ? client.DownloadString(Get<string>("server") + path) : client.UploadString(Get<string>("server") + path, json);
                return reply.Length == 0 ? null : JObject.Parse(reply);
            }
        }

        private class Runner : MarshalByRefObject
        {
            public string Run(CrossAppDomainDelegate body)
            {
                try
                {
                    body();
                    return null;
                }
                catch (Exception e)
                {
                    try
                    {
                        if (program != null && program.IsAlive)
                        {
                            // Nothing open, so the program exits without asking.
                            window?.BeginInvoke(new Action(() =>
                            {
                                Agent.GetAgent().Stop();
                                Application.Exit();
                            }));
                            program.Join(10000);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    return e.ToString();
                }
                finally
                {
                    AppDomain.CurrentDomain.SetData("running", program != null && program.IsAlive);
                }
            }
        }
    }
}
