/*
 * Test harness that runs the program inside the test process and drives it from outside. Console
 * output goes into one shared, append-only buffer, and the hub process's output goes into another.
 * A test takes a mark (the current length) before it acts, then polls with Wait.Until for text
 * printed after that mark, so output from earlier steps or tests never matches. Run captures
 * output, starts the hub once, clears the folder, swaps in its own standard input and starts the
 * program on an STA thread. Its Dispose types "exit" and stops the static connection.
 */
using CameraControl;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CameraControl.Tests {

    /// <summary>
    /// Everything the program and the camera stand-in print, kept for the tests to wait on.
    /// </summary>
    public class Output : TextWriter {
        /// <summary>
        /// Never cleared, so marks stay valid as offsets for the whole test process; every read and
        /// write locks on it.
        /// </summary>
        private static readonly StringBuilder _text = new StringBuilder();
        private static readonly Output _instance = new Output();

        public override Encoding Encoding { get { return Encoding.UTF8; } }

        /// <summary>
        /// Only the char overload is overridden; TextWriter's other Write overloads end up here one
        /// character at a time.
        /// </summary>
        public override void Write(char value) {
            lock (_text) {
                _text.Append(value);
            }
        }

        public static void Capture() {
            // Guard so a later Run does not replace the writer that earlier marks refer to.
            if (Console.Out != _instance) {
                Console.SetOut(_instance);
            }
        }

        public static int Mark {
            get { lock (_text) { return _text.Length; } }
        }

        /// <summary>
        /// What was printed since the mark.
        /// </summary>
        public static string Since(int mark) {
            lock (_text) {
                // The mark must not exceed the length: with mark 10 and length 25, this returns
                // the last 15 characters.
                return _text.ToString(mark, _text.Length - mark);
            }
        }

        public static string WaitFor(string expected, int mark, int ms = 15000) {
            // The failure message is built once, when Until is called, so it shows the output as
            // it stood then.
            Wait.Until(() => Since(mark).Contains(expected), ms, "output \"" + expected + "\" in:\n" + Since(mark));
            return Since(mark);
        }
    }

    public static class Wait {
        public static void Until(Func<bool> condition, int ms, string what) {
            Stopwatch sw = Stopwatch.StartNew();
            // The condition is checked before any sleep, so one that already holds returns at
            // once; otherwise it polls every 50 ms until the time runs out.
            while (!condition()) {
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }
    }

    /// <summary>
    /// Standard input for the window: the lines a test types, then the end of input.
    /// </summary>
    public class LineInput : TextReader {
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

        public void Type(string line) {
            _lines.Add(line);
        }

        public void End() {
            _lines.CompleteAdding();
        }

        public override string ReadLine() {
            string line;
            // Blocks until a line is typed or End is called; once input is complete and empty, it
            // returns null, which a reader takes as end of input.
            return _lines.TryTake(out line, Timeout.Infinite) ? line : null;
        }
    }

    /// <summary>
    /// The hub stand-in, started once for all the tests.
    /// </summary>
    public static class Hub {
        private static Process _process;
        private static readonly StringBuilder _lines = new StringBuilder();

        public static void Start() {
            // Started once per test process; later calls return here.
            if (_process != null) {
                return;
            }
            // Relative path, resolved against the current directory.
            string dll = Path.GetFullPath("../../../../stubs/hub/bin/Debug/net10.0/hub.dll");
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + dll + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            _process = Process.Start(info);
            _process.OutputDataReceived += (s, e) => { lock (_lines) { _lines.AppendLine(e.Data); } };
            _process.BeginOutputReadLine();
            // Kills the hub when the test process unloads or exits; the exception thrown if it has
            // already exited is ignored.
            EventHandler stop = (s, e) => { try { _process.Kill(); } catch (Exception) { } };
            AppDomain.CurrentDomain.DomainUnload += stop;
            AppDomain.CurrentDomain.ProcessExit += stop;
            Wait.Until(() => Text.Contains("hub listening"), 30000, "the hub stand-in");
        }

        public static string Text {
            get { lock (_lines) { return _lines.ToString(); } }
        }

        /// <summary>
        /// Types a line into the hub and waits until it prints the expected line.
        /// </summary>
        public static void Send(string line, string expected) {
            // The mark is taken before writing, so only new text can match; an empty expected
            // string matches at once, so the call only writes the line.
            int mark = Text.Length;
            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
            Wait.Until(() => Text.Substring(mark).Contains(expected), 15000, "hub line \"" + expected + "\" in:\n" + Text.Substring(mark));
        }
    }

    /// <summary>
    /// A run of the program as Program.Main makes it, on a thread of its own, with the settings
    /// passed as Main passes them. Its command lines are typed on the window's standard input.
    /// </summary>
    public class Run : IDisposable {
        public readonly LineInput Input = new LineInput();
        public readonly int Mark;
        public readonly string Folder;
        private readonly Thread _thread;

        public Run(string folder, string args = "", int cameras = 1, int id = 0, bool allowAeMode = false,
            bool antiTurnOff = false, int delay = 30000, string expected = "Selezionata camera numero") {
            Output.Capture();
            Hub.Start();
            Folder = folder;
            // Deleting the folder keeps files from an earlier run from satisfying a check.
            if (Directory.Exists(folder)) {
                Directory.Delete(folder, true);
            }
            // Standard input is swapped before the thread starts, so the program reads this run's
            // Input.
            Console.SetIn(Input);
            Mark = Output.Mark;
            // With folder "t_hubtake" and id 0, this gives "command=run idcamera=0
            // folder=t_hubtake/ file=img.jpg ".
            string line = "command=run idcamera=" + id + " folder=" + folder + "/ file=img.jpg " + args;
            _thread = new Thread(() => {
                // The thread ends once the constructor returns and dispose has run; Ended and
                // Dispose join on this thread.
                new CameraControlMain(line, cameras, id, allowAeMode, antiTurnOff, delay, 600, 400).dispose();
            });
            // WinForms windows need a single-threaded apartment.
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            Output.WaitFor(expected, Mark);
        }

        public static T FindForm<T>() where T : Form {
            T form = null;
            Wait.Until(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault()) != null, 15000, typeof(T).Name);
            return form;
        }

        /// <summary>
        /// Waits until the window is up and connected to the hub.
        /// </summary>
        public MainWindow Window() {
            MainWindow window = FindForm<MainWindow>();
            // Waits on static state, so it only holds for the run that is current.
            Wait.Until(() => Program.controller != null && SignalR._connection != null
                && SignalR._connection.State == Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected, 15000, "the hub connection");
            return window;
        }

        public static TResult OnUiThread<TResult>(Control control, Func<TResult> f) {
            // Invoke runs f on the control's thread and blocks until it returns an object, which
            // is cast back.
            return (TResult)control.Invoke(f);
        }

        public static string Status(MainWindow window) {
            return OnUiThread(window, () => window.statusLabel.Text);
        }

        public string Type(string line, string expected) {
            int mark = Output.Mark;
            Input.Type(line);
            return Output.WaitFor(expected, mark);
        }

        public bool Ended(int ms) {
            return _thread.Join(ms);
        }

        public void Dispose() {
            // Join(0) tells whether the program has already ended; if not, "exit" is typed and the
            // wait lasts up to 15 s.
            if (!_thread.Join(0)) {
                Input.Type("exit");
                _thread.Join(15000);
            }
            // After End, further ReadLine calls on this Input return null.
            Input.End();
            if (SignalR._connection != null) {
                // Waits at most 5 s for the connection to stop.
                SignalR._connection.StopAsync().Wait(5000);
            }
        }
    }
}
