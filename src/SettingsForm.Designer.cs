namespace SoundAgent
{
    partial class SettingsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._NotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this._TrayMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._SettingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._ExitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._AgentIdLabel = new System.Windows.Forms.Label();
            this._AgentIdTextBox = new System.Windows.Forms.TextBox();
            this._SaveButton = new System.Windows.Forms.Button();
            this._StateCaptionLabel = new System.Windows.Forms.Label();
            this._StateLabel = new System.Windows.Forms.Label();
            this._VersionCaptionLabel = new System.Windows.Forms.Label();
            this._VersionLabel = new System.Windows.Forms.Label();
            this._TrayMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // _NotifyIcon
            // 
            this._NotifyIcon.ContextMenuStrip = this._TrayMenu;
            this._NotifyIcon.Icon = global::SoundAgent.Properties.Resources.InactiveIcon;
            this._NotifyIcon.Text = "SoundAgent";
            this._NotifyIcon.Visible = true;
            this._NotifyIcon.DoubleClick += new System.EventHandler(this.OnShowSettings);
            // 
            // _TrayMenu
            // 
            this._TrayMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._SettingsMenuItem,
            this._ExitMenuItem});
            this._TrayMenu.Name = "_TrayMenu";
            this._TrayMenu.Size = new System.Drawing.Size(117, 48);
            // 
            // _SettingsMenuItem
            // 
            this._SettingsMenuItem.Name = "_SettingsMenuItem";
            this._SettingsMenuItem.Size = new System.Drawing.Size(116, 22);
            this._SettingsMenuItem.Text = "Settings";
            this._SettingsMenuItem.Click += new System.EventHandler(this.OnShowSettings);
            // 
            // _ExitMenuItem
            // 
            this._ExitMenuItem.Name = "_ExitMenuItem";
            this._ExitMenuItem.Size = new System.Drawing.Size(116, 22);
            this._ExitMenuItem.Text = "Exit";
            this._ExitMenuItem.Click += new System.EventHandler(this.OnExitClick);
            // 
            // _AgentIdLabel
            // 
            this._AgentIdLabel.AutoSize = true;
            this._AgentIdLabel.Location = new System.Drawing.Point(12, 15);
            this._AgentIdLabel.Name = "_AgentIdLabel";
            this._AgentIdLabel.Size = new System.Drawing.Size(49, 13);
            this._AgentIdLabel.Text = "Agent id:";
            // 
            // _AgentIdTextBox
            // 
            this._AgentIdTextBox.Location = new System.Drawing.Point(80, 12);
            this._AgentIdTextBox.Name = "_AgentIdTextBox";
            this._AgentIdTextBox.Size = new System.Drawing.Size(150, 20);
            this._AgentIdTextBox.TabIndex = 0;
            // 
            // _SaveButton
            // 
            this._SaveButton.Location = new System.Drawing.Point(236, 10);
            this._SaveButton.Name = "_SaveButton";
            this._SaveButton.Size = new System.Drawing.Size(75, 23);
            this._SaveButton.TabIndex = 1;
            this._SaveButton.Text = "Save";
            this._SaveButton.UseVisualStyleBackColor = true;
            this._SaveButton.Click += new System.EventHandler(this.OnSaveClick);
            // 
            // _StateCaptionLabel
            // 
            this._StateCaptionLabel.AutoSize = true;
            this._StateCaptionLabel.Location = new System.Drawing.Point(12, 45);
            this._StateCaptionLabel.Name = "_StateCaptionLabel";
            this._StateCaptionLabel.Size = new System.Drawing.Size(35, 13);
            this._StateCaptionLabel.Text = "State:";
            // 
            // _StateLabel
            // 
            this._StateLabel.AutoSize = true;
            this._StateLabel.Location = new System.Drawing.Point(80, 45);
            this._StateLabel.Name = "_StateLabel";
            this._StateLabel.Size = new System.Drawing.Size(73, 13);
            this._StateLabel.Text = "Disconnected";
            // 
            // _VersionCaptionLabel
            // 
            this._VersionCaptionLabel.AutoSize = true;
            this._VersionCaptionLabel.Location = new System.Drawing.Point(12, 70);
            this._VersionCaptionLabel.Name = "_VersionCaptionLabel";
            this._VersionCaptionLabel.Size = new System.Drawing.Size(45, 13);
            this._VersionCaptionLabel.Text = "Version:";
            // 
            // _VersionLabel
            // 
            this._VersionLabel.AutoSize = true;
            this._VersionLabel.Location = new System.Drawing.Point(80, 70);
            this._VersionLabel.Name = "_VersionLabel";
            this._VersionLabel.Size = new System.Drawing.Size(0, 13);
            // 
            // SettingsForm
            // 
            this.AcceptButton = this._SaveButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 96);
            this.Controls.Add(this._VersionLabel);
            this.Controls.Add(this._VersionCaptionLabel);
            this.Controls.Add(this._StateLabel);
            this.Controls.Add(this._StateCaptionLabel);
            this.Controls.Add(this._SaveButton);
            this.Controls.Add(this._AgentIdTextBox);
            this.Controls.Add(this._AgentIdLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SoundAgent";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this._TrayMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.NotifyIcon _NotifyIcon;
        private System.Windows.Forms.ContextMenuStrip _TrayMenu;
        private System.Windows.Forms.ToolStripMenuItem _SettingsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _ExitMenuItem;
        private System.Windows.Forms.Label _AgentIdLabel;
        private System.Windows.Forms.TextBox _AgentIdTextBox;
        private System.Windows.Forms.Button _SaveButton;
        private System.Windows.Forms.Label _StateCaptionLabel;
        private System.Windows.Forms.Label _StateLabel;
        private System.Windows.Forms.Label _VersionCaptionLabel;
        private System.Windows.Forms.Label _VersionLabel;
    }
}
