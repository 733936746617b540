using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BrightIdeasSoftware;
using RenvaVio.InfoListViewModel;
using RenvaVio.ProgrammerWorkerModel;
using RenvaVio.StatusBarModel;
using RenvaVio.ToolStripExtraModel;
using RenvaVioDevice;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenvaVio.Tests
{
    /// <summary>
    /// Runs RenvaVio as Program.Main does, on a UI thread of its own, and answers its dialogs as a
    /// user would: each dialog is recorded, then the button named by the next queued answer (or
    /// OK, Close, Yes) is clicked.
    /// </summary>
    sealed class AppUnderTest : IDisposable
    {
        readonly Thread thread;
        readonly HashSet<Form> answered = new HashSet<Form>();
        public readonly List<string> Dialogs = new List<string>();
        public readonly Queue<string> Answers = new Queue<string>();
        public Action<Form> FileDialog;
        public MainForm Form;
        UiThreadContext context;

        public AppUnderTest(params string[] args)
        {
            typeof(MainForm).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            thread = new Thread(() =>
            {
                context = new UiThreadContext();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += delegate { AnswerDialogs(); };
                timer.Start();
                // Program.Main takes this instance; Mono installs its own synchronization context
                // as the window is made, so UiThreadContext is put back in its place.
                MainForm.Instance.HandleCreated += delegate { SynchronizationContext.SetSynchronizationContext(context); };
                typeof(MainForm).Assembly.GetType("RenvaVio.Program")
                    .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
                timer.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Wait(() => (Form = (MainForm)typeof(MainForm).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)) != null
                        && Form.IsHandleCreated, false);
            Wait(() => Form.Visible);
        }

        /// <summary>
        /// Starts the program with /scan and waits until it lists the device and is idle.
        /// </summary>
        public static AppUnderTest StartAndFind(params string[] args)
        {
            AppUnderTest app = new AppUnderTest(args.Concat(new[] { "/scan" }).ToArray());
            app.Wait(() => app.List.Items.Count > 0);
            app.WaitIdle();
            return app;
        }

        public bool Closed { get { return !thread.IsAlive; } }

        public T Get<T>(string field)
        {
            return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public ToolStripExtra ToolStrip { get { return Get<ToolStripExtra>("toolStripExtra"); } }
        public TreeListView List { get { return Get<TreeListView>("treeListView"); } }
        public StatusBarExtra StatusBar { get { return Get<StatusBarExtra>("statusBar"); } }
        public ProgrammerWorker Worker { get { return Get<ProgrammerWorker>("programmerWorker"); } }

        /// <summary>
        /// Runs function on the UI thread, where Mono's Application.Run has installed a
        /// WindowsFormsSynchronizationContext that posts only to the first UI thread of the
        /// process: UiThreadContext takes its place, so that the worker reports back here.
        /// </summary>
        public T Invoke<T>(Func<T> function)
        {
            return (T)Form.Invoke(new Func<T>(() =>
            {
                SynchronizationContext.SetSynchronizationContext(context);
                return function();
            }));
        }

        public void Click(Func<ToolStripExtra, ButtonExtra> button)
        {
            Form.BeginInvoke(new Action(() =>
            {
                SynchronizationContext.SetSynchronizationContext(context);
                button(ToolStrip).PerformClick();
            }));
        }

        /// <summary>
        /// Rows of the device list, each column's text joined with '|'.
        /// </summary>
        public List<string> Rows()
        {
            return Invoke(() => Enumerable.Range(0, List.Items.Count).Select(i => string.Join("|",
                List.Items[i].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToList());
        }

        public PortInfoListViewItem SelectedRow()
        {
            return Invoke(() => List.SelectedItem == null ? null : (PortInfoListViewItem)List.SelectedItem.RowObject);
        }

        public bool Responsive(Func<ToolStripExtra, ButtonExtra> button)
        {
            return Invoke(() => button(ToolStrip).Responsive);
        }

        /// <summary>
        /// Waits until the worker is idle and the status shows Ready.
        /// </summary>
        public void WaitIdle(int seconds = 30)
        {
            Wait(() => !Worker.IsBusy && StatusBar.LabelText == "Ready", true, seconds);
        }

        public ProgrammerWorker.EResultCodeType LastResult()
        {
            object completed = typeof(ProgrammerWorker).GetField("completed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Worker);
            return ((ProgrammerWorker.CompletedParameter)completed).result;
        }

        public void WaitForDialog(string text, int seconds = 30)
        {
            Wait(() => { lock (Dialogs) { return Dialogs.Any(d => d.Contains(text)); } }, false, seconds);
        }

        public void Wait(Func<bool> condition, bool onUiThread = true, int seconds = 20)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!(onUiThread ? Invoke(condition) : condition()))
            {
                if (DateTime.Now > until)
                {
                    Assert.Fail("timed out; dialogs: " + string.Join(" / ", Dialogs) + (Form == null ? "" :
                        "; status: " + Invoke(() => StatusBar.LabelText + ", busy " + Worker.IsBusy + ", " + SynchronizationContext.Current)));
                }
                Assert.True(thread.IsAlive || !onUiThread, "the program has ended");
                Thread.Sleep(100);
            }
        }

        void AnswerDialogs()
        {
            foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
            {
                // A dialog of another test's program is left to that program.
                if (dialog is MainForm || dialog.InvokeRequired || !dialog.Visible || answered.Contains(dialog))
                {
                    continue;
                }
                answered.Add(dialog);
                lock (Dialogs)
                {
                    Dialogs.Add(dialog.Text + ": " + string.Join(" ", Controls(dialog).OfType<Label>().Select(l => l.Text)
                        .Concat(Controls(dialog).OfType<GroupBox>().Select(g => g.Text))));
                }
                if (dialog.GetType().DeclaringType == typeof(CommonDialog))
                {
                    FileDialog(dialog);
                    continue;
                }
                string answer = Answers.Count > 0 ? Answers.Dequeue() : null;
                Button button = Controls(dialog).OfType<Button>().Where(b => b.Visible).FirstOrDefault(b =>
                    answer != null ? b.Text == answer : (b.Text == "OK" || b.Text == "Close" || b.Text == "Yes"));
                button.PerformClick();
            }
        }

        public static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Controls(child))
                {
                    yield return grandChild;
                }
            }
        }

        /// <summary>
        /// Closes the program as a user would, answering Yes to its question, once each dialog's
        /// loop has ended (ShowDialog then destroys its handle): a close inside that loop ends
        /// the loop and leaves Mono's Application.Run running without its form.
        /// </summary>
        public void Dispose()
        {
            if (thread.IsAlive)
            {
                Answers.Clear();
                Wait(() => answered.All(dialog => !dialog.IsHandleCreated));
                Form.BeginInvoke(new Action(() => Form.Close()));
                Assert.True(thread.Join(20000), "the program did not end");
            }
        }

        /// <summary>
        /// The settings file of an environment, as RenvaVio places it.
        /// </summary>
        public static string SettingsFile(string environment)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                "Norvebex", "RenvaVio", environment, "RenvaVio.xml");
        }

        public static void WriteSettings(string environment, string sections)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile(environment)));
            File.WriteAllText(SettingsFile(environment), "<?xml version=\"1.0\" encoding=\"utf-8\"?><settings>" + sections + "</settings>");
        }

        /// <summary>
        /// Kills the instance that RenvaVio started of itself with /scan; false if there was none.
        /// </summary>
        public static bool KillRestartedInstance()
        {
            DateTime until = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < until)
            {
                foreach (string dir in Directory.GetDirectories("/proc"))
                {
                    string commandLine;
                    try
                    {
                        commandLine = File.ReadAllText(Path.Combine(dir, "cmdline"));
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (commandLine.Contains("RenvaVio.exe\0/scan"))
                    {
                        Process.Start("kill", Path.GetFileName(dir)).WaitForExit();
                        return true;
                    }
                }
                Thread.Sleep(200);
            }
            return false;
        }
    }

    /// <summary>
    /// Lets the program's worker report back to the UI thread that made this context.
    /// </summary>
    sealed class UiThreadContext : SynchronizationContext
    {
        readonly Control control = new Control();

        public UiThreadContext()
        {
            control.CreateControl();
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            control.BeginInvoke(callback, state);
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            control.Invoke(callback, state);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    /// <summary>
    /// The stand-in device of stubs/Device, run as its own process on a port of its own.
    /// </summary>
    sealed class StandInDevice : IDisposable
    {
        static int nextPort = 50;
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        public readonly string Port = "/dev/ttyACM" + nextPort++;
        public readonly string FlashFile = Path.GetTempFileName();

        public StandInDevice(params string[] options)
        {
            File.Delete(FlashFile);
            ProcessStartInfo start = new ProcessStartInfo("mono",
                string.Join(" ", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RenvaVioDevice.exe"),
                                         "--port", Port, "--flash-file", FlashFile }.Concat(options)));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); } };
            process.ErrorDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); } };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            WaitFor(" -> ");
        }

        public string Output
        {
            get { lock (output) { return output.ToString(); } }
        }

        public void WaitFor(string text, int seconds = 20)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!Output.Contains(text))
            {
                Assert.True(DateTime.Now < until && !process.HasExited, "the stand-in did not print '" + text + "': " + Output);
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            Process.Start("kill", process.Id.ToString()).WaitForExit();
            process.WaitForExit(10000);
            File.Delete(FlashFile);
        }
    }

    /// <summary>
    /// A peer on a pseudo-terminal that answers each line it receives with the reply given for
    /// it, or with nothing when the reply is null.
    /// </summary>
    sealed class ScriptedPeer : IDisposable
    {
        static int nextPort = 80;
        readonly PseudoTerminal terminal;
        readonly Thread thread;
        volatile bool stop;
        public readonly string Port = "/dev/ttyACM" + nextPort++;

        public ScriptedPeer(Func<string, string> reply)
        {
            terminal = new PseudoTerminal(Port);
            thread = new Thread(() =>
            {
                byte[] buffer = new byte[256];
                string received = string.Empty;
                while (!stop)
                {
                    int n = terminal.Read(buffer, 50, () => terminal.Write(Encoding.ASCII.GetBytes("\n")));
                    received += Encoding.ASCII.GetString(buffer, 0, n);
                    int end;
                    while ((end = received.IndexOf('\n')) >= 0)
                    {
                        string answer = reply(received.Substring(0, end));
                        received = received.Substring(end + 1);
                        if (answer != null)
                        {
                            terminal.Write(Encoding.ASCII.GetBytes(answer));
                        }
                    }
                }
            });
            thread.Start();
        }

        public void Dispose()
        {
            stop = true;
            thread.Join();
            terminal.Dispose();
        }
    }
}
