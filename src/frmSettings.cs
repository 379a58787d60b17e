/*
 * Edits the user name, password and client name: the constructor shows the user as user@domain
 * when a domain is set, and saving splits it back, validates the entry on a fresh CitrixConfig,
 * then copies it into the shared configs and writes both. Save sets DialogResult to OK and Save
 * and Refresh to Retry, while an invalid entry leaves it unset.
 */
using System;
using System.Windows.Forms;

namespace SYTANOR.Hosted.Client
{
    public partial class frmSettings : Form
    {
        private CitrixConfig cfg;
        private LauncherConfig config;

        public frmSettings(CitrixConfig cfg, LauncherConfig config)
        {
            InitializeComponent();
            this.cfg = cfg;
            this.config = config;
            txtUserName.Text = string.IsNullOrEmpty(cfg.domain) ? cfg.username : $"{cfg.username}@{cfg.domain}";
            txtPassword.Text = cfg.password;
            txtClientName.Text = cfg.clientName;
        }

        /// <summary>
        /// Saves settings.json and the credential; a user saved without a domain gets the default
        /// one when the settings are next loaded.
        /// </summary>
        private bool SaveSettings()
        {
            // user@corp gives the user name user and the domain corp; with more than one @ only
            // the first two parts are kept.
            var userName = txtUserName.Text.Split('@');
            var entered = new CitrixConfig
            {
                username = userName[0],
                domain = userName.Length > 1 ? userName[1] : null,
                password = txtPassword.Text,
                clientName = txtClientName.Text
            };
            // Validating a separate object leaves cfg untouched when the entry is rejected.
            if (!entered.ValidCredentials)
            {
                MessageBox.Show("Please enter a user name, a password and a client name.", "Settings");
                return false;
            }

            cfg.username = entered.username;
            cfg.domain = entered.domain;
            cfg.password = entered.password;
            cfg.clientName = entered.clientName;
            config.ClientName = cfg.clientName;
            config.SaveSettings();
            // The launcher settings are written first, so they are saved even when the credential
            // save reports false.
            return cfg.SaveSettings();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            if (SaveSettings())
            {
                DialogResult = DialogResult.OK;
            }
        }

        private void btnSaveRefresh_Click(object sender, EventArgs e)
        {
            if (SaveSettings())
            {
                DialogResult = DialogResult.Retry;
            }
        }
    }
}
