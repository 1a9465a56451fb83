using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WindowsFormsApp1;
using WindowsFormsApp1.entity;

namespace Tests
{
    /// <summary>
    /// Test helpers: the stand-in store server shared by all tests, message pumping, reflection on
    /// the forms' private parts, and child runs of this exe for the flows that end the process.
    /// </summary>
    public static class Store
    {
        public static readonly StoreServer.StoreServer Server = new StoreServer.StoreServer(5080);

        static Store()
        {
            Server.Start();
        }
    }

    public static class Ui
    {
        public static void Setup()
        {
            GC.KeepAlive(Store.Server);
            // The poll loops of earlier tests' windows never end and each holds a pool thread, so
            // a new window's loop would start late.
            ThreadPool.SetMinThreads(64, 64);
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Global.Initialize().gamePath = Path.Combine(Path.GetTempPath(), "games-" + Guid.NewGuid().ToString("N"));
            Global.Initialize().buyed = false;
        }

        public static bool PumpUntil(Func<bool> condition, int milliseconds = 20000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        public static T Newest<T>() where T : Form
        {
            return Application.OpenForms.OfType<T>().LastOrDefault();
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        public static void Call(object owner, string name, params object[] args)
        {
            owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);
        }

        public static Button FindButton(Control parent, string text)
        {
            foreach (Control control in parent.Controls)
            {
                var button = control as Button ?? FindButton(control, text);
                if (button != null && button.Text == text)
                {
                    return button;
                }
            }
            return null;
        }

        public static int OrderCount()
        {
            lock (Store.Server.Orders)
            {
                return Store.Server.Orders.Count;
            }
        }

        public static List<string> OrderKeys()
        {
            lock (Store.Server.Orders)
            {
                return Store.Server.Orders.Keys.ToList();
            }
        }

        /// <summary>
        /// Clicks a channel while the server holds its orders past the click's 200 ms pause, so a
        /// poll of the order made before the switch outlasts it. Then pays that order and tells
        /// whether the window stays, as it does when that order's poll loop has ended.
        /// </summary>
        public static bool SwitchEndsTheOldPoll(Form window, string channel, List<string> before)
        {
            var old = OrderKeys().Except(before).Single();
            var held = new ManualResetEvent(false);
            new Thread(() => { lock (Store.Server.Orders) { held.Set(); Thread.Sleep(400); } }).Start();
            held.WaitOne();
            FindButton(window, channel).PerformClick();
            PumpUntil(() => false, 200);
            lock (Store.Server.Orders)
            {
                Store.Server.Orders[old] = 3;
            }
            PumpUntil(() => false, 1000);
            return window.Visible;
        }

        /// <summary>
        /// Runs this exe with a scenario and returns its output, or null when it does not end.
        /// </summary>
        public static string RunChild(params string[] args)
        {
            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests.exe")}\" {string.Join(" ", args)}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var child = Process.Start(start))
            {
                var output = child.StandardOutput.ReadToEndAsync();
                return child.WaitForExit(60000) ? output.Result : null;
            }
        }

        /// <summary>
        /// Child scenarios. "form4 folder": downloads the first game through Progress2 and presses
        /// Form4's button. "form5": closes Form3, then the Form5 that opens.
        /// </summary>
        public static void Main(string[] args)
        {
            Global.Initialize().GameDetailChooseNow = new GameDetail { Key = "campaign", Launcher = "campaign.exe" };
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            Form first;
            if (args[0] == "form4")
            {
                Global.Initialize().gamePath = args[1];
                first = new Progress2(ApiDomain.I().GetGameUrl("campaign").Data.Url);
                timer.Tick += (s, e) => Newest<Form4>()?.Controls.OfType<Button>().First().PerformClick();
            }
            else
            {
                Global.Initialize().gameDetail = ApiDomain.I().GetGameDetails().Data;
                first = new Form3();
                var closedForm3 = false;
                timer.Tick += (s, e) =>
                {
                    var form5 = Newest<Form5>();
                    if (form5 != null)
                    {
                        Console.WriteLine("Form5 opened");
                        FindButton(form5, "×").PerformClick();
                    }
                    else if (!closedForm3)
                    {
                        closedForm3 = true;
                        // Posted, so the dialog's modal loop runs outside this tick.
                        first.BeginInvoke(new Action(() => FindButton(first, "×").PerformClick()));
                    }
                };
            }
            timer.Start();
            Application.Run(first);
        }
    }
}
