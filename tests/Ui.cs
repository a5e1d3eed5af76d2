using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

// Windows Forms wants one UI thread: the tests take turns on it.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HwTest.Tests
{
    /// <summary>
    /// One Windows Forms thread with a message loop for every test. Tests marshal their steps onto
    /// it, reach the form's parts by their field names, and poll for results while it pumps.
    /// </summary>
    static class Ui
    {
        private static readonly Control Host;
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static Ui()
        {
            var ready = new ManualResetEvent(false);
            Control host = null;
            var t = new Thread(() =>
            {
                host = new Control();
                host.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true, Name = "ui" };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            ready.WaitOne();
            Host = host;
        }

        public static T Run<T>(Func<T> f) { return (T)Host.Invoke(f); }
        public static void Do(Action a) { Host.Invoke(a); }

        public static void WaitFor(Func<bool> done, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!Run(done))
            {
                if (DateTime.Now > end) throw new TimeoutException("waited " + seconds + " s");
                Thread.Sleep(100);
            }
        }

        public static T Get<T>(object o, string field) { return (T)o.GetType().GetField(field, Any).GetValue(o); }
        public static void Set(object o, string field, object value) { o.GetType().GetField(field, Any).SetValue(o, value); }
        public static object Call(object o, string method, params object[] args) { return o.GetType().GetMethod(method, Any).Invoke(o, args); }

        /// <summary>Opens the main window as Program does and waits for the scan to finish.</summary>
        public static MainForm OpenMain()
        {
            MainForm f = Run(() => { var m = new MainForm(); m.Show(); return m; });
            WaitFor(() => Get<Sensors>(f, "_sensors") != null, 60);
            return f;
        }

        /// <summary>A left click on the control, the way its Click handlers get it.</summary>
        public static void Click(object owner, string field) { Do(() => Call(Get<Control>(owner, field), "OnClick", EventArgs.Empty)); }

        /// <summary>Presses the side navigation's item for the page.</summary>
        public static void Nav(MainForm f, string key)
        {
            Do(() =>
            {
                var nav = Get<SideNav>(f, "_nav");
                int i = nav.Items.FindIndex(it => it.Key == key);
                Call(nav, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 40, 84 + i * 44 + 18, 0));
            });
        }

        /// <summary>Points the WMI stand-in at a repository file with this text.</summary>
        public static string UseRepository(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "hwtest_wmi_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text);
            Environment.SetEnvironmentVariable("HWTEST_WMI_REPOSITORY", path);
            return path;
        }
    }
}
