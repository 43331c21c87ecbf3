/*
 * Starts the server application: builds the main form, runs the plugin update check, starts the
 * network server and the process monitor, then blocks in the Windows Forms message loop until the
 * form closes. The form field is cleared before the monitor and server are stopped, so any Output
 * during shutdown reaches only the console.
 */
using System;
using System.Windows.Forms;

namespace DashServer
{
    public static class DashServerProgram
    {
        public static Server m_Server;

        static MainForm m_MainForm;
        static ProcessMonitor m_ProcessMonitor;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            m_MainForm = new MainForm();

            PluginUpdater.CheckUpdatePlugins();

            m_Server = new Server();
            m_Server.Start();

            m_ProcessMonitor = new ProcessMonitor();
            m_ProcessMonitor.StartMonitorThread();

            Application.Run(m_MainForm);
            m_MainForm = null;

            m_ProcessMonitor.StopMonitorThread();
            m_Server.Stop();
        }

        public static bool IsServerReady()
        {
            return m_Server != null && m_Server.bRunning;
        }

        public static void Output(string text, bool balloon)
        {
            Console.WriteLine(text);

            // A local copy lets the null check and the call see the same reference, even while
            // Main may be clearing the field.
            MainForm form = m_MainForm;
            if (form != null)
                form.Output(text, balloon);
        }

        public static void ReportException(Exception e)
        {
            Output(e.ToString(), false);
        }
    }
}
