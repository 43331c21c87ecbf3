/*
 * Puts an icon with an Exit menu item in the notification area. Exit is forwarded to the main
 * form's ExitApplication and a left click to its ShowForm. Balloon messages are shown through the
 * icon, and Dispose hides and releases it.
 */
using System;
using System.Windows.Forms;

namespace DashServer
{
    public class SystemTray
    {
        /// <summary>
        /// Balloon display time in milliseconds, so 30000 asks for 30 seconds.
        /// </summary>
        static int BalloonTipTimeout = 30000;
        NotifyIcon trayIcon;
        ContextMenu trayMenu;

        MainForm m_ParentForm = null;

        public SystemTray(MainForm parentForm)
        {
            m_ParentForm = parentForm;

            trayMenu = new ContextMenu();
            trayMenu.MenuItems.Add("Exit", new EventHandler(m_ParentForm.ExitApplication));

            trayIcon = new NotifyIcon();
            trayIcon.Text = "DashPanelServer";
            trayIcon.Icon = Properties.Resources.draneno_icon;

            trayIcon.ContextMenu = trayMenu;
            trayIcon.Visible = true;
            trayIcon.MouseUp += new MouseEventHandler(trayIcon_MouseUp);
        }

        public void DisplayBaloonTip(string message)
        {
            trayIcon.BalloonTipText = message;
            trayIcon.ShowBalloonTip(BalloonTipTimeout);
        }

        void trayIcon_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                m_ParentForm.ShowForm();
            }
        }

        public void Dispose()
        {
            trayIcon.Visible = false;
            trayIcon.Dispose();
        }
    }
}
