/*
 * A WinForms timer ticks every 200 ms on the test thread, so it keeps running inside a drill-down
 * window's modal loop. Each tick closes at most one print preview or message box, counting or
 * recording it. Only when neither is found does the tick hand the first visible form from the
 * DRARIVEL.Acctg.FinStmt namespace to onShown, and it does that once. The static helpers write
 * sample settings files pointed at a given server, read fields by name and pick a free port. A
 * driver must exist before the window is shown and be disposed after it closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace DRARIVEL.Acctg.Tests
{
    /// <summary>
    /// Plays the user while a drill-down window is shown modally: answers message boxes, then
    /// hands the window to the test's action once it is up.
    /// </summary>
    public sealed class WindowDriver : IDisposable
    {
        /// <summary>
        /// System.Windows.Forms.Timer fires through the UI thread's message loop, which a modal
        /// ShowDialog keeps pumping.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 200 };
        private readonly Action<Form> onShown;
        /// <summary>
        /// Set on the first hand-over, so onShown runs only once even though the window is still
        /// found on later ticks.
        /// </summary>
        private bool acted;

        public List<string> Messages { get; } = new List<string>();
        public int Previews { get; private set; }
        public Form Window { get; private set; }
        public string WindowText { get; private set; }

        public WindowDriver(Action<Form> onShown)
        {
            this.onShown = onShown;
            timer.Tick += (s, e) => Tick();
            timer.Start();
        }

        private void Tick()
        {
            // Iterates over a copy, because closing a form changes Application.OpenForms.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form is PrintPreviewDialog preview && preview.Visible)
                {
                    Previews++;
                    form.Close();
                    return;
                }
                // Message boxes are matched by type name. The recorded text joins the texts of the
                // form's controls with its msgbox_text field, so tests can search it for the error
                // wording.
                if (form.GetType().Name == "MessageBoxForm" || form is ThreadExceptionDialog)
                {
                    Messages.Add(form.GetType().Name + ": " + string.Join(" ", form.Controls.Cast<Control>().Select(c => c.Text)) + " " + MessageText(form));
                    form.Close();
                    return;
                }
            }

            var window = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Namespace == "DRARIVEL.Acctg.FinStmt" && f.Visible);
            if (window != null && !acted)
            {
                acted = true;
                Window = window;
                WindowText = window.Text;
                // Run from the message loop rather than inside this tick, so that the ticks go on
                // answering message boxes while the action waits on one.
                window.BeginInvoke(new Action(() => onShown(window)));
            }
        }

        /// <summary>
        /// Empty when the form has no msgbox_text field.
        /// </summary>
        private static string MessageText(Form form) =>
            form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form) as string ?? "";

        /// <summary>
        /// Throws NullReferenceException if the runtime type has no field of that name.
        /// </summary>
        public static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

        public static string Sample(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples", name);

        /// <summary>A copy of a sample file whose Server is the given one.</summary>
        public static string SampleAt(string name, string server, string element = null, string value = null)
        {
            // A new GUID prefix on each call keeps copies apart; the files are not deleted here.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "-" + name);
            var text = File.ReadAllText(Sample(name));
            // Every Server element is replaced. When element is given, every occurrence of it gets
            // value as its content, inserted as is without XML escaping.
            text = System.Text.RegularExpressions.Regex.Replace(text, "<Server>[^<]*</Server>", "<Server>" + server + "</Server>");
            if (element != null)
                text = System.Text.RegularExpressions.Regex.Replace(text, $"<{element}>[^<]*</{element}>", $"<{element}>{value}</{element}>");
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Asks the OS for a free loopback port and releases it at once; the caller binds it later.
        /// </summary>
        public static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
