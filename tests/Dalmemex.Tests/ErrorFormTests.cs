/*
 * Tests for the error dialog opened by Debug.ShowErrorDialog and for sending its report. Each test
 * starts DebugService.exe under mono on a fixed port with a temp file for reports, and makes that
 * process the default web proxy so every request reaches it. Dispose kills the process and deletes
 * the file. ShowDialog runs the modal dialog with a timer that calls the test's callback once the
 * dialog is open and closes any message box it raises. Find and Press locate controls by name and
 * feed keys straight to the form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Dalmemex.Tests
{
    /// <summary>
    /// Der Fehlerdialog ueber Debug.ShowErrorDialog und das Senden an den Ersatz-Webservice aus stubs/.
    /// </summary>
    public class ErrorFormTests : IDisposable
    {
        /// <summary>
        /// The port is fixed and shared by the service process and the proxy setting. Test
        /// parallelization is off in this assembly, so only one service holds it at a time.
        /// </summary>
        const int StubPort = 18431;
        /// <summary>
        /// GetTempFileName creates the file empty, which SendFailureKeepsTheDialogOpen relies on
        /// when it expects an empty string.
        /// </summary>
        readonly string _reports = Path.GetTempFileName();
        readonly Process _stub;
        // Ohne Einstiegs-Assembly (Testhost) nennt Mono Produkt und Version der Bibliothek.
        static readonly string Version = typeof(Debug).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

        public ErrorFormTests()
        {
            _stub = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DebugService.exe") + " " + StubPort + " " + _reports) { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading the first output line waits until the service reports that it is listening,
            // so no request goes out before it is ready.
            _stub.StandardOutput.ReadLine();
            // Every WebRequest without its own proxy now goes to the local service, whatever host
            // its URL names.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", StubPort);
        }

        public void Dispose()
        {
            _stub.Kill();
            _stub.WaitForExit();
            File.Delete(_reports);
            Debug.Dispose();
        }

        /// <summary>
        /// Returns a thrown ArgumentException with message "outer fault" and ParamName "paramX".
        /// Its InnerException is an InvalidOperationException, so both carry real stack traces.
        /// </summary>
        static Exception Chain()
        {
            try
            {
                try
                {
                    throw new InvalidOperationException("inner fault");
                }
                catch (Exception inner)
                {
                    throw new ArgumentException("outer fault", "paramX", inner);
                }
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Zeigt den Dialog; onShown laeuft einmal, sobald er offen ist. Gibt den Text der MessageBox zurueck, die ein Tick schliesst.
        /// </summary>
        static string ShowDialog(Exception ex, Action<Form> onShown)
        {
            string message = null;
            bool shown = false;
            // A Windows Forms timer ticks on the UI thread inside the dialog's modal loop, so the
            // handler can reach the forms while ShowErrorDialog blocks.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    // A message box is recognised by its private msgbox_text field, read by
                    // reflection; forms without that field are passed over.
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                    {
                        message = (string)text.GetValue(form);
                        form.Close();
                        return;
                    }
                }
                // The callback is posted only once, on the first tick that finds an open form.
                if (!shown && Application.OpenForms.Count > 0)
                {
                    shown = true;
                    // Erst nach dem Tick: so laeuft der Timer weiter, waehrend eine MessageBox offen ist.
                    Application.OpenForms[0].BeginInvoke(onShown, Application.OpenForms[0]);
                }
            };
            timer.Start();
            // This call blocks until the dialog closes. The timer is stopped right after, so no
            // tick reaches a later test.
            Debug.ShowErrorDialog(ex);
            timer.Stop();
            return message;
        }

        static Control Find(Form form, string name)
        {
            // The search includes nested controls and takes the first match; an unknown name
            // throws IndexOutOfRangeException.
            return form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Xvfb hat keinen Fenstermanager und damit kein aktives Fenster fuer SendKeys: die Taste geht als KeyPress an das Formular.
        /// </summary>
        static void Press(Form form, char key)
        {
            // OnKeyPress is protected on Control, so it is reached by reflection and invoked on
            // the form itself.
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new KeyPressEventArgs(key) });
        }

        [Fact]
        public void DialogShowsTheExceptionOnEachTab()
        {
            Exception ex = Chain();
            string type = null, message = null, source = null, method = null, stack = null, other = null;
            TreeNode tree = null;
            // It starts true, so the last assertion fails unless the callback ran and saw the form
            // hidden.
            bool openAfterSlash = true;
            ShowDialog(ex, delegate (Form form)
            {
                type = Find(form, "txtExceptionTypeValue").Text;
                message = Find(form, "txtExceptionMessageValue").Text;
                source = Find(form, "txtExceptionSourceValue").Text;
                method = Find(form, "txtExceptionTargetMethodValue").Text;
                // The keys '2', '3' and '4' are pressed before reading the stack trace, the
                // inner-exception tree and the other-info list, so each key is expected to switch
                // to that tab. The key '/' is expected to close the dialog.
                Press(form, '2');
                stack = Find(form, "txtStacktrace").Text;
                Press(form, '3');
                tree = ((TreeView)Find(form, "trvInnerExceptions")).Nodes[0];
                Press(form, '4');
                foreach (ListViewItem item in ((ListView)Find(form, "lstOtherInfo")).Items)
                {
                    other += item.Text + "=" + item.SubItems[1].Text + ";";
                }
                Press(form, '/');
                openAfterSlash = form.Visible;
            });

            Assert.Equal("System.ArgumentException", type);
            Assert.Equal(ex.Message, message);
            Assert.Equal(ex.Source, source);
            Assert.EndsWith("::Chain()", method);
            // The expected stack text is the outer trace, two CRLFs, and then the inner trace.
            Assert.Equal(ex.StackTrace + "\r\n\r\n" + ex.InnerException.StackTrace, stack);
            Assert.Equal("System.ArgumentException", tree.Text);
            // The expected tree has the outer type at the root, its message as first child and the
            // inner exception's type as third child. That node has the inner message first.
            Assert.Equal(ex.Message, tree.Nodes[0].Text);
            Assert.Equal("System.InvalidOperationException", tree.Nodes[2].Text);
            Assert.Equal("inner fault", tree.Nodes[2].Nodes[0].Text);
            // ParamName is expected among the extra properties, listed as name=value pairs.
            Assert.Contains("ParamName=paramX;", other);
            Assert.False(openAfterSlash);
        }

        [Fact]
        public void ErrorLogBesideTheExeOnlyWhenNotLoggingToFile()
        {
            string errorLog = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "error.log");
            string debugLog = Application.ExecutablePath.Substring(0, Application.ExecutablePath.Length - 4) + "_debug.log";
            File.Delete(errorLog);
            File.Delete(debugLog);
            Exception ex = Chain();
            Debug.Lizenz = "L-42";
            Debug.SetUp(null, true);
            ShowDialog(ex, delegate (Form form) { Press(form, '/'); });
            Debug.Dispose();

            // With SetUp(null, true) the error goes into the debug log as " Error : outer fault",
            // and no error.log is created.
            Assert.False(File.Exists(errorLog));
            Assert.Contains(" Error : outer fault", File.ReadAllText(debugLog));

            // With false the report is expected in error.log beside the executable. It should hold
            // the app name and version, the license, the outer and inner messages each followed by
            // its trace, and an 80-dash separator.
            Debug.SetUp(null, false);
            ShowDialog(ex, delegate (Form form) { Press(form, '/'); });

            string text = File.ReadAllText(errorLog);
            Assert.Contains("App: Dalmemex V" + Version, text);
            Assert.Contains("Lizenz: L-42", text);
            Assert.Contains(" " + ex.Message + "\r\n" + ex.StackTrace, text);
            Assert.Contains(" inner fault\r\n" + ex.InnerException.StackTrace, text);
            Assert.Contains(new string('-', 80), text);
        }

        [Fact]
        public void SendDeliversTheReportAndCloses()
        {
            Exception ex = Chain();
            Debug.Lizenz = "L-42";
            bool open = true;
            string shown = ShowDialog(ex, delegate (Form form)
            {
                // Enter is expected to send the report and hide the form at once. The message box
                // that follows must show the thank-you text.
                Press(form, '\r');
                open = form.Visible;
            });

            Assert.Equal("Vielen Dank!", shown);
            Assert.False(open);
            string report = File.ReadAllText(_reports);
            // The service writes each field as "Name: value\n". ExMessage is expected to hold the
            // outer message, its trace, the inner message and the inner trace, joined and ended by
            // CRLF, and exStackTrace to be empty.
            Assert.Contains("ProgName: Dalmemex\nProgVersion: " + Version + "\nProgLizenz: L-42\n", report);
            Assert.Contains("ProgComputer: " + Environment.MachineName + ", User: " + Environment.UserName + "\r\nPath: ", report);
            Assert.Contains("ExMessage: " + ex.Message + "\r\n" + ex.StackTrace + "\r\ninner fault\r\n" + ex.InnerException.StackTrace + "\r\n\nexStackTrace: \n", report);
        }

        [Fact]
        public void SendFailureKeepsTheDialogOpen()
        {
            // Port 1 on loopback leaves the proxy unreachable, so the send fails.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 1);
            bool open = false;
            string shown = ShowDialog(Chain(), delegate (Form form)
            {
                Press(form, '\r');
                open = form.Visible;
                // Since the dialog stays open, '/' closes it so that ShowErrorDialog returns.
                Press(form, '/');
            });

            Assert.StartsWith("Fehler beim Senden: ", shown);
            Assert.True(open);
            // No request reached the service, so the report file stays as created: empty.
            Assert.Equal(string.Empty, File.ReadAllText(_reports));
        }

        [Fact]
        public void ClientCallsReachTheService()
        {
            // The client class is called directly, once synchronously and once through Begin/End.
            // Both calls travel through the default proxy to the service, whatever host the URL
            // names.
            zalroVik.localhost.Debug client = new zalroVik.localhost.Debug();
            client.Url = "http://debug.example/debug.asmx";
            client.DebugInfo("Prog", "1.0", "L", "PC", "msg", "trace");
            client.EndDebugInfo(client.BeginDebugInfo("Prog2", "2.0", "L2", "PC2", "msg2", "trace2", null, null));

            string report = File.ReadAllText(_reports);
            Assert.Contains("ProgName: Prog\nProgVersion: 1.0\nProgLizenz: L\nProgComputer: PC\nExMessage: msg\nexStackTrace: trace\n", report);
            Assert.Contains("ProgName: Prog2\nProgVersion: 2.0\nProgLizenz: L2\nProgComputer: PC2\nExMessage: msg2\nexStackTrace: trace2\n", report);
        }
    }
}
