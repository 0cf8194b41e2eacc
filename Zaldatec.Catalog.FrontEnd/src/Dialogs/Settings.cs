/*
 * Shows a dialog that reads six service settings from a profile section, clamps each into its
 * track bar, and shows them in labels that are redrawn on every ValueChanged event. When the form
 * loads, the provider and the form are handed to ProviderOptionsManager. Only the OK handler
 * writes the values back; Cancel has no handler, so the profile stays unchanged.
 */
using System;
using System.Windows.Forms;

using Zaldatec.Catalog.Config;
using Zaldatec.Catalog.Settings;

namespace Zaldatec.Catalog.FrontEnd.Dialogs
{
    /// <summary>
    /// The service settings of a profile (section "Service"); the provider decides which of them apply.
    /// </summary>
    public class Settings : Form
    {
        private const string Section = BaseSyncSettings.ServiceSection;
        /// <summary>
        /// CatalogDataInterval is stored in milliseconds but shown in hours. The default of
        /// 86400000 divided by this gives 24, the bar's maximum.
        /// </summary>
        private const int MillisecondsPerHour = 3600000;

        private readonly Profile _profile;
        private readonly Provider _provider;

        public Settings(Profile profile, Provider provider)
        {
            _profile = profile;
            _provider = provider;
            InitializeComponent();

            SetValue(trbUsers, profile.GetValue(Section, "UserBatch", 100));
            SetValue(trbSendUsersInBatch, profile.GetValue(Section, "BatchEnabled", false) ? 1 : 0);
            SetValue(trbThreads, profile.GetValue(Section, "Threads", 1));
            SetValue(trbCalendarDelay, profile.GetValue(Section, "CalendarDelay", 0));
            SetValue(trbCatalogData, profile.GetValue(Section, "CatalogDataInterval", 86400000) / MillisecondsPerHour);
            SetValue(tbCarrotWebServicesTimeOutValue, profile.GetValue(Section, "WebServiceTimeOut", 100));
            // Setting a bar to the value it already holds raises no ValueChanged event, for
            // example a delay of 0, so the labels are filled here explicitly.
            ShowValues(this, EventArgs.Empty);
        }

        private static void SetValue(TrackBar trackBar, int value)
        {
            // TrackBar.Value throws outside Minimum..Maximum, so stored values are clamped first.
            // For example, Threads 20 becomes 10 and UserBatch 0 becomes 1.
            trackBar.Value = Math.Max(trackBar.Minimum, Math.Min(value, trackBar.Maximum));
        }

        private void Settings_Load(object sender, EventArgs e)
        {
            new ProviderOptionsManager().Apply(_provider, this);
        }

        private void ShowValues(object sender, EventArgs e)
        {
            lblUsers.Text = string.Format("Users per batch: {0}", trbUsers.Value);
            lblSendUsers.Text = string.Format("Send users in batches: {0}", trbSendUsersInBatch.Value == 1 ? "yes" : "no");
            lblThreads.Text = string.Format("Threads: {0}", trbThreads.Value);
            lblDelayCalendar.Text = string.Format("Delay between calendars: {0} ms", trbCalendarDelay.Value);
            lblCatalogData.Text = string.Format("Send all data every: {0} h", trbCatalogData.Value);
            lblCarrotWebServiceTimeout.Text = string.Format("Catalog web service timeout: {0} s", tbCarrotWebServicesTimeOutValue.Value);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            _profile.SetValue(Section, "UserBatch", trbUsers.Value);
            // The 0/1 bar is stored as a bool, the inverse of the conversion made in the
            // constructor.
            _profile.SetValue(Section, "BatchEnabled", trbSendUsersInBatch.Value == 1);
            _profile.SetValue(Section, "Threads", trbThreads.Value);
            _profile.SetValue(Section, "CalendarDelay", trbCalendarDelay.Value);
            // Whole hours are converted back, so 6 becomes 21600000. A stored 5400000 loads as 1
            // through integer division and is saved as 3600000 if OK is clicked.
            _profile.SetValue(Section, "CatalogDataInterval", trbCatalogData.Value * MillisecondsPerHour);
            _profile.SetValue(Section, "WebServiceTimeOut", tbCarrotWebServicesTimeOutValue.Value);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.lblUsers = new System.Windows.Forms.Label();
            this.trbUsers = new System.Windows.Forms.TrackBar();
            this.lblSendUsers = new System.Windows.Forms.Label();
            this.trbSendUsersInBatch = new System.Windows.Forms.TrackBar();
            this.lblThreads = new System.Windows.Forms.Label();
            this.trbThreads = new System.Windows.Forms.TrackBar();
            this.lblDelayCalendar = new System.Windows.Forms.Label();
            this.trbCalendarDelay = new System.Windows.Forms.TrackBar();
            this.lblCarrotWebServiceTimeout = new System.Windows.Forms.Label();
            this.tbCarrotWebServicesTimeOutValue = new System.Windows.Forms.TrackBar();
            this.grpSubscriptionSettings = new System.Windows.Forms.GroupBox();
            this.lblCatalogData = new System.Windows.Forms.Label();
            this.trbCatalogData = new System.Windows.Forms.TrackBar();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grpSubscriptionSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblUsers, trbUsers
            // 
            this.lblUsers.AutoSize = true;
            this.lblUsers.Location = new System.Drawing.Point(12, 15);
            this.lblUsers.Name = "lblUsers";
            this.trbUsers.Location = new System.Drawing.Point(220, 12);
            this.trbUsers.Maximum = 500;
            this.trbUsers.Minimum = 1;
            this.trbUsers.Name = "trbUsers";
            this.trbUsers.Size = new System.Drawing.Size(250, 45);
            this.trbUsers.TickFrequency = 50;
            this.trbUsers.ValueChanged += new System.EventHandler(this.ShowValues);
            // 
            // lblSendUsers, trbSendUsersInBatch
            // 
            this.lblSendUsers.AutoSize = true;
            this.lblSendUsers.Location = new System.Drawing.Point(12, 65);
            this.lblSendUsers.Name = "lblSendUsers";
            this.trbSendUsersInBatch.Location = new System.Drawing.Point(220, 62);
            this.trbSendUsersInBatch.Maximum = 1;
            this.trbSendUsersInBatch.Name = "trbSendUsersInBatch";
            this.trbSendUsersInBatch.Size = new System.Drawing.Size(250, 45);
            this.trbSendUsersInBatch.ValueChanged += new System.EventHandler(this.ShowValues);
            // 
            // lblThreads, trbThreads
            // 
            this.lblThreads.AutoSize = true;
            this.lblThreads.Location = new System.Drawing.Point(12, 115);
            this.lblThreads.Name = "lblThreads";
            this.trbThreads.Location = new System.Drawing.Point(220, 112);
            this.trbThreads.Maximum = 10;
            this.trbThreads.Minimum = 1;
            this.trbThreads.Name = "trbThreads";
            this.trbThreads.Size = new System.Drawing.Size(250, 45);
            this.trbThreads.ValueChanged += new System.EventHandler(this.ShowValues);
            // 
            // lblDelayCalendar, trbCalendarDelay
            // 
            this.lblDelayCalendar.AutoSize = true;
            this.lblDelayCalendar.Location = new System.Drawing.Point(12, 165);
            this.lblDelayCalendar.Name = "lblDelayCalendar";
            this.trbCalendarDelay.Location = new System.Drawing.Point(220, 162);
            this.trbCalendarDelay.Maximum = 1000;
            this.trbCalendarDelay.Name = "trbCalendarDelay";
            this.trbCalendarDelay.Size = new System.Drawing.Size(250, 45);
            this.trbCalendarDelay.SmallChange = 10;
            this.trbCalendarDelay.TickFrequency = 100;
            this.trbCalendarDelay.ValueChanged += new System.EventHandler(this.ShowValues);
            // 
            // lblCarrotWebServiceTimeout, tbCarrotWebServicesTimeOutValue
            // 
            this.lblCarrotWebServiceTimeout.AutoSize = true;
            this.lblCarrotWebServiceTimeout.Location = new System.Drawing.Point(12, 215);
            this.lblCarrotWebServiceTimeout.Name = "lblCarrotWebServiceTimeout";
            this.tbCarrotWebServicesTimeOutValue.Location = new System.Drawing.Point(220, 212);
            this.tbCarrotWebServicesTimeOutValue.Maximum = 300;
            this.tbCarrotWebServicesTimeOutValue.Minimum = 10;
            this.tbCarrotWebServicesTimeOutValue.Name = "tbCarrotWebServicesTimeOutValue";
            this.tbCarrotWebServicesTimeOutValue.Size = new System.Drawing.Size(250, 45);
            this.tbCarrotWebServicesTimeOutValue.TickFrequency = 30;
            this.tbCarrotWebServicesTimeOutValue.ValueChanged += new System.EventHandler(this.ShowValues);
            // 
            // grpSubscriptionSettings
            // 
            this.grpSubscriptionSettings.Controls.Add(this.lblCatalogData);
            this.grpSubscriptionSettings.Controls.Add(this.trbCatalogData);
            this.grpSubscriptionSettings.Location = new System.Drawing.Point(12, 262);
            this.grpSubscriptionSettings.Name = "grpSubscriptionSettings";
            this.grpSubscriptionSettings.Size = new System.Drawing.Size(466, 70);
            this.grpSubscriptionSettings.Text = "Subscriptions";
            // 
            // lblCatalogData, trbCatalogData
            // 
            this.lblCatalogData.AutoSize = true;
            this.lblCatalogData.Location = new System.Drawing.Point(6, 25);
            this.lblCatalogData.Name = "lblCatalogData";
            this.trbCatalogData.Location = new System.Drawing.Point(208, 19);
            this.trbCatalogData.Maximum = 24;
            this.trbCatalogData.Minimum = 1;
            this.trbCatalogData.Name = "trbCatalogData";
            this.trbCatalogData.Size = new System.Drawing.Size(250, 45);
            this.trbCatalogData.ValueChanged += new System.EventHandler(this.ShowValues);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(322, 345);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(403, 345);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            // 
            // Settings
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(490, 380);
            this.Controls.Add(this.lblUsers);
            this.Controls.Add(this.trbUsers);
            this.Controls.Add(this.lblSendUsers);
            this.Controls.Add(this.trbSendUsersInBatch);
            this.Controls.Add(this.lblThreads);
            this.Controls.Add(this.trbThreads);
            this.Controls.Add(this.lblDelayCalendar);
            this.Controls.Add(this.trbCalendarDelay);
            this.Controls.Add(this.lblCarrotWebServiceTimeout);
            this.Controls.Add(this.tbCarrotWebServicesTimeOutValue);
            this.Controls.Add(this.grpSubscriptionSettings);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Settings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Service settings";
            this.Load += new System.EventHandler(this.Settings_Load);
            this.grpSubscriptionSettings.ResumeLayout(false);
            this.grpSubscriptionSettings.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private Label lblUsers;
        private TrackBar trbUsers;
        private Label lblSendUsers;
        private TrackBar trbSendUsersInBatch;
        private Label lblThreads;
        private TrackBar trbThreads;
        private Label lblDelayCalendar;
        private TrackBar trbCalendarDelay;
        private Label lblCarrotWebServiceTimeout;
        private TrackBar tbCarrotWebServicesTimeOutValue;
        private GroupBox grpSubscriptionSettings;
        private Label lblCatalogData;
        private TrackBar trbCatalogData;
        private Button btnOK;
        private Button btnCancel;
    }
}
