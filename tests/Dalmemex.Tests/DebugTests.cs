/*
 * xUnit tests drive the static Debug logger end to end: each test configures it with SetUp and
 * sometimes the static flags, writes lines, calls Dispose and then reads the files it produced.
 * Debug is static and every test shares one log file, so parallel runs are switched off for the
 * assembly. The constructor deletes the file before each test, and Dispose resets the flags so one
 * test's settings do not carry into the next.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Dalmemex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalmemex.Tests
{
    /// <summary>
    /// Die Logging-Jobs von Debug, wie ein Aufrufer sie benutzt: SetUp, AddText, Dispose.
    /// </summary>
    public class DebugTests : IDisposable
    {
        /// <summary>
        /// The path is the executable path with its last four characters (the extension) cut off
        /// and "_debug.log" appended, so app.exe gives app_debug.log.
        /// </summary>
        static readonly string LogFile = Application.ExecutablePath.Substring(0, Application.ExecutablePath.Length - 4) + "_debug.log";

        public DebugTests()
        {
            File.Delete(LogFile);
        }

        public void Dispose()
        {
            Debug.Dispose();
            Debug.DisplayOnlyErrorText = false;
            Debug.EventLogName = null;
        }

        /// <summary>
        /// Dispose comes before the read, so the returned lines include everything still pending.
        /// They match only this call's lines because the constructor deleted the file.
        /// </summary>
        static string[] Log(object display, params string[] lines)
        {
            Debug.SetUp(display, true);
            foreach (string line in lines)
            {
                Debug.AddText(line);
            }
            Debug.Dispose();
            return File.ReadAllLines(LogFile);
        }

        [Fact]
        public void FileAndTextBoxGetEachLine()
        {
            TextBox box = new TextBox();
            string[] file = Log(box, "first", "second");

            Assert.Equal(2, file.Length);
            // Each file line is expected as two non-space tokens, a space, and then the text.
            Assert.Matches(@"^\S+ \S+ first$", file[0]);
            Assert.EndsWith(" second", file[1]);
            // The text box gets the same lines as the file, each ended with CRLF.
            Assert.Equal(file[0] + "\r\n" + file[1] + "\r\n", box.Text);
        }

        [Fact]
        public void ListBoxGetsAnItemEachAndSelectsTheLast()
        {
            ListBox list = new ListBox();
            Log(list, "one", "two", "three");

            Assert.Equal(3, list.Items.Count);
            Assert.EndsWith(" three", (string)list.Items[2]);
            // Index 2 is the last of the three items.
            Assert.Equal(2, list.SelectedIndex);
        }

        [Fact]
        public void Log4EveryDayWritesTodaysFile()
        {
            // The daily name replaces "_debug.log" with "_Debug", today's date as yyyyMMdd and
            // ".Log".
            string daily = LogFile.Replace("_debug.log", "_Debug" + DateTime.Now.ToString("yyyyMMdd") + ".Log");
            File.Delete(daily);
            Debug.SetUp(null, true);
            // The flag is set after SetUp and before the first line. The line is expected only in
            // the daily file, with no _debug.log created at all.
            Debug.Log4EveryDay = true;
            Debug.AddText("daily line");
            Debug.Dispose();

            Assert.EndsWith(" daily line", File.ReadAllText(daily).Trim());
            Assert.False(File.Exists(LogFile));
        }

        [Fact]
        public void DisplayOnlyErrorTextFiltersTheDisplayNotTheFile()
        {
            TextBox box = new TextBox();
            Debug.DisplayOnlyErrorText = true;
            // Only the second line contains ERROR, so the file keeps both lines and the box only
            // that one.
            string[] file = Log(box, "all fine", "an ERROR happened");

            Assert.Equal(2, file.Length);
            Assert.Equal(file[1] + "\r\n", box.Text);
        }

        [Fact]
        public void EventLogGetsOneEntryForEachShownLine()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dalmemex-eventlog-" + Guid.NewGuid().ToString("N"));
            // This setting makes the event log write entries as files under a local folder, so the
            // test can count them.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            Debug.EventLogName = "DalmemexTest";
            Log(null, "plain line", "error line");
            Debug.DisplayOnlyErrorText = true;
            // The second round runs with the filter on. Of the four lines, three entries are
            // expected: both lines of the first round plus "second error". The event log therefore
            // follows the display filter, not the file.
            Log(null, "filtered line", "second error");

            string[] entries = Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories);
            Assert.Equal(3, entries.Length);
            string all = string.Join("|", Array.ConvertAll(entries, File.ReadAllText));
            Assert.Contains("plain line", all);
            Assert.Contains("second error", all);
            Assert.DoesNotContain("filtered line", all);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FileGetsTheLinesWhenTheEventSourceCannotBeCreated()
        {
            // GetTempFileName creates a file, so the event log path names a file rather than a
            // folder and the source cannot be created there. The line must still reach the log
            // file.
            string notAFolder = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + notAFolder);
            Debug.EventLogName = "DalmemexTest";
            string[] file = Log(null, "still logged");
            File.Delete(notAFolder);

            Assert.EndsWith(" still logged", file[0]);
        }

        [Fact]
        public void LogExceptionWritesPrefixMessageAndStackTrace()
        {
            Exception ex;
            try
            {
                throw new InvalidOperationException("broken");
            }
            catch (Exception e)
            {
                ex = e;
            }
            Debug.SetUp(null, true);
            Debug.LogException("Laden", ex);
            // A null exception is expected to write nothing, so the "Leer" prefix never appears.
            Debug.LogException("Leer", null);
            Debug.Dispose();

            string text = File.ReadAllText(LogFile);
            // The expected layout is the prefix, a colon, the message, CRLF, and then the stack
            // trace.
            Assert.Contains(" Laden: broken\r\n" + ex.StackTrace, text);
            Assert.DoesNotContain("Leer", text);
        }

        [Fact]
        public void DisposeWritesWhatIsStillQueued()
        {
            string[] lines = new string[2000];
            for (int i = 0; i < lines.Length; i++)
            {
                lines[i] = "line " + i;
            }
            // Dispose follows the 2000 writes at once, so a full count shows Dispose writes every
            // queued line rather than dropping the rest.
            string[] file = Log(null, lines);

            Assert.Equal(lines.Length, file.Length);
            Assert.EndsWith(" line 1999", file[1999]);
        }

        [Fact]
        public void LinesFromSeveralThreadsAllReachTheFile()
        {
            Debug.SetUp(null, true);
            Thread[] threads = new Thread[4];
            for (int t = 0; t < threads.Length; t++)
            {
                threads[t] = new Thread(delegate ()
                {
                    // 4 threads × 5000 calls gives the 20000 lines expected, none lost or merged.
                    for (int i = 0; i < 5000; i++)
                    {
                        Debug.AddText("line " + i);
                    }
                });
                threads[t].Start();
            }
            foreach (Thread thread in threads)
            {
                thread.Join();
            }
            Debug.Dispose();

            Assert.Equal(20000, File.ReadAllLines(LogFile).Length);
        }

        [Fact]
        public void DisposeOnTheDisplaysThreadWhileTheWorkerUpdatesIt()
        {
            ListBox list = new ListBox();
            // The list box is created, shown and disposed on this one thread. The 10-second Join
            // below fails the test if Dispose does not return while the list is being updated.
            Thread ui = new Thread(delegate ()
            {
                Form form = new Form();
                form.Controls.Add(list);
                form.Show();
                Debug.SetUp(list, true);
                Debug.AddText("from the worker");
                // The pause leaves time for the line to be handed to the list box before Dispose.
                Thread.Sleep(500);
                Debug.Dispose();
                Application.DoEvents();
                form.Close();
            });
            // As a background thread it cannot keep the test process alive if Dispose hangs.
            ui.IsBackground = true;
            ui.Start();

            Assert.True(ui.Join(10000), "Dispose did not return");
            // The item is read after the thread has ended, so it must have reached the list box
            // before Dispose returned.
            Assert.EndsWith(" from the worker", (string)list.Items[0]);
        }
    }
}
