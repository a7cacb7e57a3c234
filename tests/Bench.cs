/*
 * Builds a serial bench for one test. socat joins two pseudo-terminals under a fresh temp folder.
 * One end goes to the form, and the other is driven by a Beacon thread or, line by line, by Expect
 * and Reply. WaitFor pumps the UI so the timer and serial replies can run between test steps.
 * Answers must be queued before the action that shows their dialog. Dispose stops the timer before
 * closing forms, then kills socat, which ends the background threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BeaconConfig.Tests
{
    /// <summary>
    /// One test's bench: a socat pty pair whose one end is DataForm.ActivePort, as Program sets it,
    /// and whose other end is played by the beacon stand-in or by the test itself. Dialogs are
    /// answered from a WinForms Timer, in the order queued; one with no answer queued is closed.
    /// Each dialog is recorded in Seen as "caption|message".
    /// </summary>
    public class Bench : IDisposable
    {
        /// <summary>
        /// First-line prefix of an upgrade file; the tests append the version digits, as in Header
        /// + "01.06".
        /// </summary>
        public const string Header = "WelraZo E100 Software Upgrade - Ver ";

        /// <summary>
        /// Static so that SerialEvents.Start runs once for the whole test process rather than once
        /// per bench.
        /// </summary>
        private static bool EventsStarted = false;

        public readonly string Folder;
        public readonly List<string> Seen = new List<string>();

        private readonly Process Socat;
        private readonly string Device;
        /// <summary>
        /// Only the head is ever tried; a dialog whose caption differs from it is closed, and the
        /// head waits for a later dialog.
        /// </summary>
        private readonly Queue<KeyValuePair<string, Action<Form>>> Answers = new Queue<KeyValuePair<string, Action<Form>>>();
        /// <summary>
        /// Dialogs already recorded, so one still open on a later tick is neither logged nor
        /// answered again.
        /// </summary>
        private readonly HashSet<Form> Handled = new HashSet<Form>();
        private readonly System.Windows.Forms.Timer DialogTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Filled by the PlayBeacon reader thread and drained on the UI thread by Expect, one entry
        /// per line received.
        /// </summary>
        private readonly BlockingCollection<string> Commands = new BlockingCollection<string>();
        private FileStream Output;

        public Bench()
        {
            if (!EventsStarted)
            {
                SerialEvents.Start();
                EventsStarted = true;
            }

            Folder = Path.Combine(Path.GetTempPath(), "beacon-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Device = Path.Combine(Folder, "beacon");
            string port = Path.Combine(Folder, "port");
            // Two raw, non-echoing ptys joined back to back; their link paths appear only once
            // socat has made them, hence the wait below.
            Socat = Process.Start("socat", "pty,raw,echo=0,link=" + Device + " pty,raw,echo=0,link=" + port);
            WaitFor(() => File.Exists(Device) && File.Exists(port));

            // DataForm fields are static and outlive a test, so each bench resets them before any
            // form opens.
            DataForm.ActivePort = port;
            DataForm.UpgradeLoaded = false;
            DataForm.Firmware = null;

            // Ticks run on the UI thread, so answers happen inside WaitFor's DoEvents or inside a
            // modal dialog's own message loop.
            DialogTimer.Interval = 100;
            DialogTimer.Tick += AnswerDialogs;
            DialogTimer.Start();
        }

        /// <summary>
        /// The beacon stand-in answers on the device end; it writes its image to Folder/image.bin.
        /// </summary>
        public void StartBeacon(string version)
        {
            // Mutes console output for the rest of the process, not only for this bench.
            Console.SetOut(TextWriter.Null);
            Beacon beacon = new Beacon(version, Path.Combine(Folder, "image.bin"));
            Background(() => beacon.Run(Device));
        }

        /// <summary>
        /// The test plays the beacon: Expect reads the commands and Reply answers them.
        /// </summary>
        public void PlayBeacon()
        {
            // Opened before the reader starts; FileShare.ReadWrite lets the reader thread open the
            // same device too.
            Output = new FileStream(Device, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            Background(() =>
            {
                using (StreamReader input = new StreamReader(new FileStream(Device, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    // ReadLine ends a line at CR, LF or CRLF and returns null at end of stream,
                    // which ends the thread.
                    string line;
                    while ((line = input.ReadLine()) != null) Commands.Add(line);
                }
            });
        }

        public void Expect(string prefix)
        {
            string command = null;
            // TryTake without a timeout returns at once, so WaitFor keeps pumping the UI until a
            // line arrives; each call consumes exactly one command, in arrival order.
            WaitFor(() => Commands.TryTake(out command));
            Assert.StartsWith(prefix, command);
        }

        public void Reply(string message)
        {
            // Example: Reply("#03:00") sends those six characters plus CR LF; Flush pushes them to
            // the pty at once.
            byte[] bytes = Encoding.ASCII.GetBytes(message + "\r\n");
            Output.Write(bytes, 0, bytes.Length);
            Output.Flush();
        }

        public static string VersionReply(string unit, string digits)
        {
            // Example: VersionReply("E100", "0105") gives "#00:E100", four pad spaces, ten spaces,
            // "0105" and four spaces; the tests expect the form to show this as 01.05.
            return "#00:" + unit.PadRight(8) + new string(' ', 10) + digits + "    ";
        }

        public string WriteFile(string name, params string[] lines)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        private void Answer(string caption, Action<Form> action)
        {
            Answers.Enqueue(new KeyValuePair<string, Action<Form>>(caption, action));
        }

        public void Choose(string path)
        {
            Answer("Select Upgrade File", dialog =>
            {
                // Fills the first editable combo box with the path and confirms through the
                // dialog's accept button.
                All<ComboBox>(dialog).First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                dialog.AcceptButton.PerformClick();
            });
        }

        public void Press(string caption, string button)
        {
            Answer(caption, dialog => All<Button>(dialog).First(b => b.Text == button).PerformClick());
        }

        /// <summary>
        /// Shows a new UpgradeForm, as Program runs it.
        /// </summary>
        public UpgradeForm Open()
        {
            UpgradeForm form = new UpgradeForm();
            form.Show();
            return form;
        }

        public static Control Find(Form form, string name)
        {
            // Searches all descendants; with no match the [0] index throws.
            return form.Controls.Find(name, true)[0];
        }

        public static bool PortOpen()
        {
            // Reads UpgradeForm's private static Port by reflection; this throws if the field is
            // absent or holds null.
            FieldInfo port = typeof(UpgradeForm).GetField("Port", BindingFlags.NonPublic | BindingFlags.Static);
            return ((System.IO.Ports.SerialPort)port.GetValue(null)).IsOpen;
        }

        /// <summary>
        /// Runs the UI until the condition holds; fails after the given seconds.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The condition is tried before each pump, so one already true returns without
                // pumping; the deadline is checked only between tries.
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "Timed out");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            DialogTimer.Stop();
            // The timer stops first so that closing forms get no answers; OpenForms is copied
            // because closing a form changes it.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close();
            if (Output != null) Output.Close();
            // Killing socat closes both ptys, ending the background threads by end of stream or
            // through their IOException handler.
            Socat.Kill();
            Socat.WaitForExit();
            Directory.Delete(Folder, true);
        }

        private void AnswerDialogs(object sender, EventArgs e)
        {
            foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
            {
                // Skips the form under test, hidden forms and any dialog already in Handled; Add
                // both tests and marks in one step.
                if (dialog is UpgradeForm || !dialog.Visible || !Handled.Add(dialog)) continue;

                // Message boxes hold their text in a private msgbox_text field; any other dialog
                // is recorded by caption alone.
                FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                Seen.Add(dialog.Text + (text == null ? "" : "|" + text.GetValue(dialog)));

                if (Answers.Count > 0 && Answers.Peek().Key == dialog.Text)
                    Answers.Dequeue().Value(dialog);
                else
                    dialog.Close();
            }
        }

        private static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            // Depth first: a control is yielded before its own descendants.
            foreach (Control child in parent.Controls)
            {
                if (child is T) yield return (T)child;
                foreach (T inner in All<T>(child)) yield return inner;
            }
        }

        private static void Background(Action run)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    run();
                }
                catch (IOException)
                {
                    // The pty pair was closed at the end of the test.
                }
            });
            // Background threads do not keep the test process alive after the run.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
