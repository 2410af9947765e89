using System;
using System.Configuration;
using System.Windows.Forms;
using NLog;
using SoundAgent.Logic;
using SoundAgent.Properties;

namespace SoundAgent
{
    public partial class SettingsForm : Form
    {
        private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();
        private readonly Worker _Worker;
        private bool _StartHidden;
        private bool _IsConnected;
        private bool _IsExit;

        public SettingsForm()
        {
            InitializeComponent();
            // Worker reports its state on other threads, even before the window is first shown: the
            // handle must exist for BeginInvoke to bring that to this thread.
            CreateHandle();
            UIHelper.Init(_NotifyIcon);
            _VersionLabel.Text = AppDeploymentHelper.GetAppVersion;

            _Worker = new Worker();
            _Worker._ConnectionStateChanged += OnConnectionStateChanged;
            AutoUpdate.Check();

            // With a saved id the program connects and stays in the tray; without one the window
            // opens so that the user can enter it.
            string agentId = ConfigurationManager.AppSettings["AgentId"];
            _AgentIdTextBox.Text = agentId;
            _StartHidden = !string.IsNullOrEmpty(agentId);
            if (_StartHidden)
            {
                _Worker.Init(agentId);
            }
        }

        protected override void SetVisibleCore(bool value)
        {
            // Application.Run shows the main window once at start.
            if (_StartHidden)
            {
                _StartHidden = false;
                value = false;
            }
            base.SetVisibleCore(value);
        }

        private void OnConnectionStateChanged(object sender, EventArgs e)
        {
            try
            {
                BeginInvoke((Action)ShowState);
            }
            catch (InvalidOperationException)
            {
                // The window is already gone: the program is closing.
            }
        }

        private void ShowState()
        {
            bool connected = _Worker.IsConnected();
            _NotifyIcon.Icon = connected ? Resources.ActiveIcon : Resources.InactiveIcon;
            _StateLabel.Text = connected ? "Connected" : "Disconnected";
            if (connected != _IsConnected)
            {
                _IsConnected = connected;
                _Logger.Info($"Connection state: {_StateLabel.Text}");
                UIHelper.Instance.Notify(_StateLabel.Text);
            }
        }

        private void OnSaveClick(object sender, EventArgs e)
        {
            string agentId = _AgentIdTextBox.Text.Trim();
            if (string.IsNullOrEmpty(agentId))
            {
                MessageBox.Show(this, "Enter the agent id.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("AgentId");
            config.AppSettings.Settings.Add("AgentId", agentId);
            config.Save(ConfigurationSaveMode.Modified);
            _Logger.Info($"Agent id saved: {agentId}");

            // Program.Main starts the program again once the message loop has ended, and the new
            // copy connects under the new id.
            Program.RestartAfterExit = true;
            ExitApp();
        }

        private void OnShowSettings(object sender, EventArgs e)
        {
            Show();
            Activate();
        }

        private void OnExitClick(object sender, EventArgs e)
        {
            ExitApp();
        }

        private void ExitApp()
        {
            _IsExit = true;
            _Worker.Stop();
            _NotifyIcon.Visible = false;
            Application.Exit();
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // The window's X hides it to the tray; only Exit and the restart end the program.
            if (!_IsExit && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
