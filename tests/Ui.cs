/*
 * Runs each test on its own STA thread, with a fresh copy of the program's folder as the current
 * directory. A 50 ms WinForms timer does two things on each tick: it records and closes any
 * visible Mono message box, and, if steps are queued and none is running, it posts Step through
 * the hidden marshal control. Step offers the front step to the open forms, newest first, and
 * dequeues it once a form accepts. The first exception from the body or from a step is rethrown by
 * Run on the calling thread, wrapped in a new exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ETaxStarTaxGold3Client.Tests
{
    /// <summary>
    /// Runs a test on one STA thread in its own copy of the program's folder, and answers the
    /// modal dialogs it opens: message boxes are recorded and closed, other forms are handed to
    /// the steps in turn.
    /// </summary>
    public sealed class Ui
    {
        /// <summary>
        /// Message box texts in the order they were closed.
        /// </summary>
        public readonly List<string> Messages = new List<string>();
        public string Folder;
        /// <summary>
        /// Steps are offered strictly first in, first out; a later step never runs before the one
        /// ahead of it accepts a form.
        /// </summary>
        private readonly Queue<Func<Form, bool>> steps = new Queue<Func<Form, bool>>();
        /// <summary>
        /// Set while a step runs. A step that opens a modal dialog keeps pumping messages, and the
        /// timer must not post a second Step meanwhile.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Created on the test thread, so BeginInvoke queues Step on that thread's message loop.
        /// </summary>
        private readonly Control marshal = new Control();
        /// <summary>
        /// Only the first step failure is kept.
        /// </summary>
        private Exception failure;

        public static void Run(Action<Ui> body)
        {
            Ui ui = new Ui();
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                // Restored in finally, because the current directory is process-wide and the next
                // test must not start inside this test's folder.
                string start = Environment.CurrentDirectory;
                // The timer ticks only while something pumps this thread's messages: a modal
                // dialog, Application.DoEvents or the program's own loop.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += delegate { ui.Tick(); };
                try
                {
                    ui.Folder = NewFolder();
                    Environment.CurrentDirectory = ui.Folder;
                    // Creating the handle is needed before BeginInvoke can post to it.
                    ui.marshal.CreateControl();
                    timer.Start();
                    body(ui);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    // Disposes every form still open, so the next test starts with none.
                    timer.Dispose();
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                        form.Dispose();
                    Environment.CurrentDirectory = start;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // A dialog that no step accepts blocks the thread forever, so the join is capped at
            // 120 seconds.
            Assert.True(thread.Join(TimeSpan.FromSeconds(120)), "the test did not finish: a dialog was not answered");
            // The body's own exception wins over a step failure when both occurred.
            if (error != null || ui.failure != null)
                throw new Exception("test failed", error ?? ui.failure);
        }

        /// <summary>
        /// The program's folder: config, the service's folder and the CA keys copied, Config a
        /// link to config.
        /// </summary>
        private static string NewFolder()
        {
            // A new GUID-named folder under the temp path, so tests never share files.
            string folder = Path.Combine(Path.GetTempPath(), "etax-" + Guid.NewGuid().ToString("N"));
            string bin = Path.GetDirectoryName(typeof(Ui).Assembly.Location) + "/";
            foreach (string name in new[] { "config", "EIService", "CAKeys" })
            {
                foreach (string file in Directory.GetFiles(Path.Combine(bin, name), "*", SearchOption.AllDirectories))
                {
                    // Keeps each file's path relative to the test binaries, so subfolders survive
                    // the copy.
                    string copy = Path.Combine(folder, file.Substring(bin.Length).TrimStart('/'));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy);
                }
            }
            // Runs ln to make a symbolic link, so paths spelled Config and config both reach the
            // copied files on a case-sensitive file system.
            Process.Start(new ProcessStartInfo("ln", "-s config Config") { WorkingDirectory = folder, UseShellExecute = false }).WaitForExit();
            return folder;
        }

        /// <summary>
        /// The next form that a step handles; a step returns false while the form is not its own.
        /// </summary>
        public void Then(params Func<Form, bool>[] next)
        {
            foreach (Func<Form, bool> step in next)
                steps.Enqueue(step);
        }

        public int Pending
        {
            get { return steps.Count; }
        }

        private void Tick()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // Mono's message box form keeps its text in the private field msgbox_text.
                if (form.GetType().Name == "MessageBoxForm" && form.Visible && !form.IsDisposed)
                {
                    Messages.Add((string)Get(form, "msgbox_text"));
                    form.Close();
                }
            }
            if (busy || steps.Count == 0)
                return;
            busy = true;
            // The step runs outside the tick, so the timer goes on answering the dialogs it opens.
            marshal.BeginInvoke((MethodInvoker)Step);
        }

        private void Step()
        {
            try
            {
                // Forms are tried newest first, so a dialog opened on top is offered before the
                // window beneath it.
                foreach (Form form in Application.OpenForms.Cast<Form>().Reverse().ToList())
                {
                    // Only visible forms are offered, and only to the front step.
                    if (form.Visible && steps.Count > 0 && steps.Peek()(form))
                    {
                        steps.Dequeue();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                failure = failure ?? ex;
                // Drops the remaining steps, so none runs after a failure; the test then ends with
                // the recorded exception.
                steps.Clear();
            }
            finally
            {
                busy = false;
            }
        }

        /// <summary>
        /// Mono's save dialog: the file name goes into its editable combo, then Save.
        /// </summary>
        public static Func<Form, bool> Save(string file)
        {
            return form =>
            {
                // Matches Mono's internal dialog form by its full type name.
                if (form.GetType().FullName != "System.Windows.Forms.CommonDialog+DialogForm")
                    return false;
                // The first drop-down combo is the file name box.
                All<ComboBox>(form).First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                All<Button>(form).First(b => b.Text == "Save").PerformClick();
                return true;
            };
        }

        public static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            // Yields depth first: each child before its own descendants, then the next child.
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                    yield return (T)child;
                foreach (T inner in All<T>(child))
                    yield return inner;
            }
        }

        public static object Get(object target, string field)
        {
            // Looks up public and non-public instance fields; an unknown name makes GetField
            // return null, and the call then throws.
            return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static T Get<T>(object target, string field)
        {
            return (T)Get(target, field);
        }

        /// <summary>
        /// Calls a private handler as its control would.
        /// </summary>
        public static void Click(object target, string handler)
        {
            // Invokes a non-public instance handler with a null sender and EventArgs.Empty.
            target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { null, EventArgs.Empty });
        }
    }
}
