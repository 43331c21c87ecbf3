/*
 * Main window with a read-only log and four buttons that start and stop the server and the
 * test-data reader. Each button's Enabled is bound to a flag on UIModel, and whenever any flag
 * changes, every button rereads its binding. Output can be called from any thread and is
 * marshalled to the UI thread, where it can also show a tray balloon. Minimising hides the window,
 * and closing it disposes the tray icon.
 */
using Shared;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DashServer
{
    public class MainForm : Form
    {
        UIModel m_UIModel = new UIModel();
        SystemTray m_SystemTray;
        DataReaderController m_TestDataController;
        TextBox m_Log;
        FlowLayoutPanel m_Buttons;

        public MainForm()
        {
            Text = "DashPanel Server";
            Icon = Properties.Resources.draneno_icon;
            ClientSize = new Size(560, 360);

            m_Log = new TextBox();
            m_Log.Multiline = true;
            m_Log.ReadOnly = true;
            m_Log.ScrollBars = ScrollBars.Vertical;
            m_Log.Dock = DockStyle.Fill;

            m_Buttons = new FlowLayoutPanel();
            m_Buttons.Dock = DockStyle.Bottom;
            m_Buttons.AutoSize = true;
            m_Buttons.Controls.Add(CreateButton("Start server", "bServerRunning", true, new EventHandler(StartServer)));
            m_Buttons.Controls.Add(CreateButton("Stop server", "bServerRunning", false, new EventHandler(StopServer)));
            m_Buttons.Controls.Add(CreateButton("Start test data", "bReaderRunning", true, new EventHandler(StartTestData)));
            m_Buttons.Controls.Add(CreateButton("Stop test data", "bReaderRunning", false, new EventHandler(StopTestData)));
            m_UIModel.PropertyChanged += new PropertyChangedEventHandler(UIModel_PropertyChanged);

            Controls.Add(m_Log);
            Controls.Add(m_Buttons);

            m_SystemTray = new SystemTray(this);

            Load += new EventHandler(MainForm_Load);
            Resize += new EventHandler(MainForm_Resize);
            FormClosed += new FormClosedEventHandler(MainForm_FormClosed);

            // Creating the window handle in the constructor lets InvokeRequired and BeginInvoke in
            // Output work for messages that arrive from other threads before Application.Run shows
            // the form.
            CreateHandle();
        }

        Button CreateButton(string text, string property, bool bInverse, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.AutoSize = true;

            // The binding only reads from the model (DataSourceUpdateMode.Never). Formatting is
            // enabled so the Format handler runs, and start buttons route the flag through
            // UIModel.SwitchBool before it reaches Enabled.
            Binding binding = new Binding("Enabled", m_UIModel, property, true, DataSourceUpdateMode.Never);
            if (bInverse)
                binding.Format += new ConvertEventHandler(UIModel.SwitchBool);
            button.DataBindings.Add(binding);

            button.Click += click;
            return button;
        }

        public void Output(string text, bool balloon)
        {
            if (InvokeRequired)
            {
                // Posts without waiting, so server threads are never blocked by the UI; the call
                // re-enters Output on the UI thread.
                BeginInvoke(new Action<string, bool>(Output), text, balloon);
                return;
            }

            m_Log.AppendText(text + Environment.NewLine);
            if (balloon)
                m_SystemTray.DisplayBaloonTip(text);
        }

        public void ShowForm()
        {
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }

        public void ExitApplication(object sender, EventArgs e)
        {
            Close();
        }

        void MainForm_Load(object sender, EventArgs e)
        {
            // The server was started in Main before the form loaded, so its state is copied into
            // the model here.
            m_UIModel.bServerRunning = DashServerProgram.IsServerReady();
        }

        void UIModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every button rereads, not just those bound to the changed flag; index 0 is the
            // single binding CreateButton adds to each control.
            foreach (Control button in m_Buttons.Controls)
                button.DataBindings[0].ReadValue();
        }

        void MainForm_Resize(object sender, EventArgs e)
        {
            // Hiding on minimise leaves the tray as the way back, and ShowForm restores the
            // window.
            if (WindowState == FormWindowState.Minimized)
                Hide();
        }

        void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_SystemTray.Dispose();
        }

        void StartServer(object sender, EventArgs e)
        {
            DashServerProgram.m_Server.Start();
            m_UIModel.bServerRunning = true;
        }

        void StopServer(object sender, EventArgs e)
        {
            DashServerProgram.m_Server.Stop();
            m_UIModel.bServerRunning = false;
        }

        void StartTestData(object sender, EventArgs e)
        {
            m_TestDataController = new DataReaderController();
            m_TestDataController.StartReaderThread(GameType.TestData, DashServerProgram.m_Server);
            m_UIModel.bReaderRunning = true;
        }

        void StopTestData(object sender, EventArgs e)
        {
            m_TestDataController.StopReaderThread();
            m_UIModel.bReaderRunning = false;
        }
    }
}
