using System;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Text;

namespace Dalmemex
{
    /// <summary>
    /// Debug-Ausgaben in Datei, Anzeige, Ereignisprotokoll und IRC.
    /// </summary>
    public class Debug 
    {
        public Debug() 
        {
            _EveryDay = false;
            _LastDay = DateTime.Now.AddDays(-1);
        }

        #region fields
        /// <summary>Das instanzierte Objekt</summary>
        public static Debug _Me;
        /// <summary>Debug-Queue</summary>
        private static Queue _MsgQ;
        /// <summary>Logdatei</summary>
        private static string _strFileName;
        /// <summary>Objekt fuer Anzeige</summary>
        private static object _DisplayObject;
        /// <summary>Ist Kopieen der Logdatei</summary>
        private static bool _EveryDay;
        /// <summary>letzter Tag</summary>
        private static DateTime _LastDay;

        /// <summary>wird noch ein Event benoetigt?</summary>
        private static bool _isAppRunning = false;
        /// <summary>Name des Event-Logs</summary>
        public static string EventLogName ;
        /// <summary>In Datei-Debug-Meldungen einschliessen</summary>
        public static bool EnableProworkxKeys;
        /// <summary>Nur Fehler anzeigen</summary>
        public static bool DisplayOnlyErrorText;
        /// <summary>Datei verwenden</summary>
        public static bool LogToFile;
        /// <summary>Midelin Lizenz-Nr</summary>
        public static string Lizenz;
        /// <summary>Irc-Debugging</summary>
        private static IrcDebug _IrcDebug;
        #endregion

        #region Exceptions
        public static void ShowErrorDialog(Exception ee)
        {
            AddText("Error : " + ee.Message + "\r\n" + ee.StackTrace);
            frmErrorForm FF = new frmErrorForm(ee);
            // ShowDialog blocks the calling thread until the user closes the error form, so the
            // error file is written afterwards.
            FF.ShowDialog();
            FF.Dispose();

            // Log the error in a separate file only when not logging to file
            if (LogToFile == false)
            {
                string strFileName;
                StreamWriter SW = null;
                try
                {
                    strFileName = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\error.log";
                    SW = new StreamWriter(strFileName, true, Encoding.Default);
                    SW.WriteLine("App: " + Application.ProductName + " V" + Application.ProductVersion);
                    SW.WriteLine("Path: " + Application.ExecutablePath);
                    SW.WriteLine("Machine: " + Environment.MachineName + ", User: " + Environment.UserName);
                    SW.WriteLine("Lizenz: " + Lizenz);
                    SW.WriteLine("OS " + Environment.OSVersion + ", NET: " + Environment.Version);
                    Exception e = ee;
                    // Write all Frames of the exception out
                    do
                    {
                        SW.Write(DateTime.Now.ToString() + " " + e.Message + "\r\n" + e.StackTrace + "\r\n");
                        e = e.InnerException;
                    } while (e != null);
                    // An 80-character dash line separates successive error reports in the appended
                    // file.
                    SW.WriteLine(new string('-', 80) + "\r\n\r\n");
                }
                catch
                {
                }
                finally
                {
                    if (SW != null)
                    {
                        SW.Close();
                        SW = null;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Einmaliges Setup, falls noch nicht einmal initialiset wurde
        /// </summary>
        /// <param name="DisplayObject">TextBox oder ListBox</param>
        /// <param name="LogFile">in Datei rausschreiben?</param>
        public static void SetUp(object DisplayObject, bool LogFile)
        {
            _DisplayObject = DisplayObject;
            LogToFile = LogFile;

            _strFileName = System.Windows.Forms.Application.ExecutablePath;
            // Cuts the last four characters of the executable path, e.g. "C:\App\Tool.exe" becomes
            // "C:\App\Tool_debug.log".
            _strFileName = _strFileName.Substring(0, _strFileName.Length - 4) + "_debug.log";
            // The queue doubles as the "already started" flag, so the worker thread is started
            // once even if SetUp or SetUpIrc is called again.
            if (_MsgQ == null)
            {
                StartLogging();
            }
        }
        /// <summary>
        /// Logging starten
        /// </summary>
        private static void StartLogging()
        {
            // _Me must exist before the thread starts, since LogThread only drains when _Me is not
            // null.
            _MsgQ = Queue.Synchronized(new Queue());
            _Me = new Debug();

            // let LogThread end before the exit of the application
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            Thread T1 = new Thread(new ThreadStart(LogThread));
            T1.Name = "zalroVik";
            _isAppRunning = true;
            T1.Start();
        }

        #region f. IRC
        public static void SetUpIrc(string strServer, int iPort, string Channel, string BotName)
        {
            _IrcDebug = new IrcDebug(strServer, iPort, Channel, BotName);

            if (_MsgQ == null)
            {
                StartLogging();
            }
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Fuer jeden Tag eine eigene Logdatei anlegen (Datum im Dateinamen)
        /// </summary>
        public static bool Log4EveryDay
        {
            set
            {
                _EveryDay = value;
            }
        }
        /// <summary>
        /// Zeile zum Log hinzufuegen
        /// </summary>
        public static void AddText(string strText)
        {
            // Messages are ignored until SetUp or SetUpIrc has created the queue.
            if (_MsgQ != null)
            {
                if (_IrcDebug != null)
                {
                    try
                    {
                        _IrcDebug.WriteMessage(DateTime.Now + " " + strText);
                    }
                    catch (Exception e)
                    {
                        // An IRC failure is recorded in the queue and IRC output is switched off
                        // for all later messages.
                        _MsgQ.Enqueue(DateTime.Now + " " + e.Message);
                        _IrcDebug = null;
                    }
                }
                try
                {
                    // limit the queue size, flush when it is full
                    if (_MsgQ.Count < 20000)
                    {
                        _MsgQ.Enqueue(DateTime.Now + " " + strText);
                    }
                    else if (_Me != null)
                    {
                        // When the queue already holds 20000 entries, it is drained on the
                        // calling thread before this message is enqueued.
                        _Me.FlushQueue();
                        _MsgQ.Enqueue(DateTime.Now + " " + strText);
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Es soll eine einheitliche Exception ausgelesen werden
        /// </summary>
        public static void LogException(string strPrefix, Exception ee)
        {
            if (ee != null)
            {
                AddText(strPrefix + ": " + ee.Message + "\r\n" + ee.StackTrace);
            }
        }
        #endregion

        #region private functions
        /// <summary>
        /// Alle anstehenden Debug-Informationen loggen
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void FlushQueue()
        {
            StreamWriter SW = null;
            try
            {
                if (_MsgQ.Count > 0)
                {
                    if (LogToFile)
                    {
                        // open logfile
                        try
                        {
                            // Called on every pass so the file name switches as soon as the date
                            // changes, not only at startup.
                            if (_EveryDay)
                            {
                                // eine neue Logdatei wird bei jedem Tag erstellt
                                CreateNewFileName();
                            }

                            // The file is opened in append mode per pass and closed in finally, so
                            // nothing stays open between ticks; on failure SW stays null and lines
                            // skip the file.
                            SW = new StreamWriter(_strFileName, true, Encoding.Default);
                        }
                        catch
                        {
                        }
                    }
                    // event log open
                    try
                    {
                        if ((EventLogName != null) && (EventLogName.Length > 0) && !EventLog.SourceExists(EventLogName))
                        {
                            // Checking or creating an event source needs sufficient rights; a
                            // failure here leaves only the event log entries out.
                            EventLog.CreateEventSource(EventLogName, EventLogName);
                        }
                    }
                    catch
                    {
                    }

                    // Drains the queue until it is empty, so messages enqueued while this pass
                    // runs are also written before the file is closed.
                    while (_MsgQ.Count > 0)
                    {
                        string strText = _MsgQ.Dequeue().ToString();
                        string strHelp = strText;

                        // With DisplayOnlyErrorText set, lines not containing "error"
                        // (case-insensitive) are blanked for the display and event log but still
                        // go to the file.
                        if ((DisplayOnlyErrorText == true) && (strText.ToLower().IndexOf("error") < 0))
                        {
                            strHelp = string.Empty;
                        }

                        if ((strHelp.Length > 0) && (_DisplayObject != null))
                        {
                            UpdateDisplay((Control)_DisplayObject, strHelp);
                        }
                        try
                        {
                            if (SW != null)
                            {
                                SW.WriteLine(strText);
                            }
                        }
                        catch
                        {
                        }

                        // do event log entry
                        try
                        {
                            if ((strHelp.Length > 0) && (EventLogName != null) && (EventLogName.Length > 0))
                            {
                                EventLog.WriteEntry(EventLogName, strHelp);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (SW != null)
                {
                    SW.Close();
                    SW = null;
                }
            }
        }
        /// <summary>
        /// Debug-Queue Eigenschaft
        /// </summary>
        public static Queue MsgQueue
        {
            get
            {
                return _MsgQ;
            }
            set
            {
                _MsgQ = value;
            }
        }
        /// <summary>
        /// Legt einen neuen Dateinamen fest mit Datumsangabe
        /// </summary>
        private static void CreateNewFileName()
        {
            // Compares dates as short-date strings, so the name changes once per calendar day;
            // _LastDay starts at yesterday, so the first call always builds a name.
            if (_LastDay.ToShortDateString() != DateTime.Now.ToShortDateString())
            {
                // neuer Name, da Datum geaendert
                _LastDay = DateTime.Now;
                _strFileName = Application.ExecutablePath;
                // Cuts the last four characters (".exe") and appends the date, e.g.
                // "C:\App\Tool.exe" becomes "C:\App\Tool_Debug20240131.Log".
                _strFileName = _strFileName.Substring(0, _strFileName.Length - 4) + "_Debug" +
                                     DateTime.Now.ToString("yyyyMMdd") + ".Log";
                
            }
        }
        #endregion

        /// <summary>
        /// Da ein statische Referenz besteht, muss vorm Beenden des Programmes diese freigegeben werden.
        /// </summary>
        public static void Dispose()
        {
            // Flushes pending messages synchronously before the references are cleared.
            if (_Me != null)
            {
                _Me.FlushQueue();
            }
            _Me = null;
            if (_IrcDebug != null)
            {
                _IrcDebug.Dispose();
                _IrcDebug = null;
            }
            if (_MsgQ != null)
            {
                _MsgQ = null;
            }
            // Clearing the flag ends the worker loop; _Me is already null, so its final drain does
            // nothing.
            _isAppRunning = false;
        }

        /// <summary>
        /// Hintergrund-Thread, der die Debug-Queue regelmaessig abarbeitet
        /// </summary>
        private static void LogThread()
        {
            while (_isAppRunning)
            {
                if (_Me != null)
                {
                    _Me.FlushQueue();
                    // The sleep sits inside the null check, so once Dispose clears _Me while
                    // _isAppRunning is still true, this loop spins without pausing.
                    Thread.Sleep(200);
                }
            }
            // One final drain after the loop catches messages queued between the last tick and the
            // stop signal.
            if (_Me != null)
            {
                _Me.FlushQueue();
            }
        }

        /// <summary>
        /// Programmende: Logging beenden und restliche Meldungen schreiben
        /// </summary>
        private static void Application_ApplicationExit(object sender, System.EventArgs e)
        {
            _isAppRunning = false;
            // release all debug strings
            try
            {
                if (_Me != null)
                {
                    _Me.FlushQueue();
                }
            }
            catch
            {
            }
        }

        #region Display
        public delegate void DelUpdateDisplay(Control c, string strText);
        /// <summary>
        /// Delegate, um das Display im UI-Thread zu aendern
        /// </summary>
        private delegate void UpdateDisplayHandler(Control c, string strText);

        /// <summary>
        /// Aendert das Display (ListBox oder TextBox)
        /// </summary>
        private void UpdateDisplay(Control c, string strText)
        {
            // InvokeRequired is read before the null check below, so a null control throws here;
            // the caller only passes a non-null display object.
            if (c.InvokeRequired == false)
            {
                ListBox L1 = null;
                TextBox T1 = null;

                if (c != null)
                {
                    // check ControlType
                    if (c.GetType() == typeof(ListBox))
                    {
                        L1 = (ListBox)c;
                        // Resumed once the line is added below.
                        L1.SuspendLayout();
                    }
                    else if (c.GetType() == typeof(TextBox))
                    {
                        T1 = (TextBox)c;
                    }
                }

                // check size of completed strings
                if (L1 != null)
                {
                    // Limitation due to repaint a result
                    while (L1.Items.Count > 1000)
                    {
                        L1.Items.RemoveAt(0);
                    }
                }

                if (L1 != null)
                {
                    L1.Items.Add(strText);
                    // Selecting the last item scrolls the list so the newest line is visible.
                    L1.SelectedIndex = L1.Items.Count - 1;
                    L1.ResumeLayout();
                }
                else if (T1 != null)
                {
                    // The whole text is reassigned on every line, and the text box has no size cap
                    // here, unlike the list.
                    T1.Text = T1.Text + strText + "\r\n";
                }
            }
            else
            {
                UpdateDisplayHandler uDH = new UpdateDisplayHandler(UpdateDisplay);
                // Re-enters this method on the control's UI thread; BeginInvoke does not block
                // the logging thread, so Dispose on the UI thread can wait for its pass.
                c.BeginInvoke(uDH, new object[]{c, strText});
            }
        }
        #endregion

    } // Debug
}
