namespace SmsVoter {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Windows.Forms;
    using System.Threading;
    using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;
    using Microsoft.WindowsMobile.PocketOutlook;
    using GloveboxLib;
    using System.Text.RegularExpressions;
    
    /// <summary>
    /// Class to hold all the main SMS Voter program functionality
    /// </summary>
    public class FrmMain : MasterForm {
        /// <summary>
        /// The second argument is false, so MessageReceived is not raised on the form's thread. The
        /// handler must marshal any UI work through Invoke. NotifyAndDelete removes each matched
        /// message from the inbox once it has been handed over.
        /// </summary>
        private Microsoft.WindowsMobile.PocketOutlook.MessageInterception.MessageInterceptor 
            smsProcessor = new MessageInterceptor(InterceptionAction.NotifyAndDelete, false);
        private Microsoft.WindowsMobile.PocketOutlook.MessageInterception.MessageCondition 
            msgCondition = new MessageCondition();
        private static DomPoll pollConfig;
        private static DomConfig systemConfig;
        public UpdateStatusHandler updateStatusDelegate;
        private string cleanedMessage;
        private Regex clean = new Regex(@"\W");
        /// <summary>
        /// There is one row per poll, and the array index, list position and poll id are all the
        /// same number (0-9). Several methods rely on this when they use SelectedIndices[0] as a
        /// poll id.
        /// </summary>
        private ListViewItem[] lviResult = new ListViewItem[10];
        private static FrmMain mainForm;
        private ViewMode currentViewMode;
        private int currentPollID;
        private char currentScore;
        private SmsMessage theSMS;
        private static bool dbOpened;
        /// <summary>
        /// The value 999 means "no digit pending". Any value outside 0-9 works, since it can never
        /// match a key number.
        /// </summary>
        private int previousKeyPress = 999;
        private object lockObject = new object();
        private Thread t;
        /// <summary>
        /// One generator is shared by the results form and the prize draw instead of each creating
        /// its own.
        /// </summary>
        private Random randomDraw = new Random();
        private object updateLock = new object();
        /// <summary>
        /// This replaces the designer caption when the form loads.
        /// </summary>
        private const string SmsVoterVersion = @"SMS Voter 2.1";

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItemOptions;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem menuItemResults;
        private System.Windows.Forms.MenuItem menuItemProperties;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem10;
        private System.Windows.Forms.ListView lvPolls;
        private System.Windows.Forms.ColumnHeader clmDescription;
        private System.Windows.Forms.ColumnHeader clmStatus;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItemVotes;
        private System.Windows.Forms.MenuItem menuItemSettings;
        private System.Windows.Forms.MenuItem menuItemState;
        private System.Windows.Forms.MenuItem menuItem11;
        private System.Windows.Forms.MenuItem menuItem12;
        private System.Windows.Forms.MenuItem menuItem13;
        private System.Windows.Forms.MenuItem menuItem14;
        private System.Windows.Forms.MenuItem menuItemSendTestVotes;
        private System.Windows.Forms.MenuItem menuItemPrizeDraw;
        private System.Windows.Forms.MenuItem menuItem16;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.MenuItem menuItemTests;
        private System.Windows.Forms.MenuItem menuItem7;
        private System.Windows.Forms.MenuItem menuItem9;

        public FrmMain() {
            try {
                // Construct UI Elements
                InitializeComponent();

                if (Platform.IsPocketPC)
                    lvPolls.Font = new System.Drawing.Font("", 10, System.Drawing.FontStyle.Bold);

                lvPolls.Focus();
                // This is set early so the static MainForm accessor returns this instance from
                // this point on.
                mainForm = this;
                this.updateStatusDelegate = new UpdateStatusHandler(UpdateStatus);

                // tidy up loose ends
                GC.WaitForPendingFinalizers();
                GC.Collect();

                // Both configuration objects must exist before the Tests menu, the poll list and
                // the interceptor are set up, because all of them read from these objects.
                systemConfig = new DomConfig(State.appDir, "SMSVoter.xml");
                this.menuItemTests.Enabled = systemConfig.TestsEnabled;

                pollConfig = new DomPoll(State.appDir, "Polls.xml");
                ShowPollsSP();

                // The interceptor starts before the database thread, so early votes rely on the
                // join in HandleIncomingSMS.
                InitInterceptor();
                // The database opens on a background thread so the form appears without waiting
                // for it. IsBackground keeps this thread from holding the process open on exit.
                t = new Thread(DBHelper.OpenVotesDB);
                t.IsBackground = true;
                // Leave this thread to do all the real work.
                t.Priority = ThreadPriority.BelowNormal;
                t.Start();

            } catch (Exception e) {
                MessageBox.Show(e.Message);
                Application.Exit();
            }
        }

 
        /// <summary>
        /// Dispose of components
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItemOptions = new System.Windows.Forms.MenuItem();
            this.menuItemState = new System.Windows.Forms.MenuItem();
            this.menuItemResults = new System.Windows.Forms.MenuItem();
            this.menuItemProperties = new System.Windows.Forms.MenuItem();
            this.menuItemPrizeDraw = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItemVotes = new System.Windows.Forms.MenuItem();
            this.menuItemSettings = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.menuItem13 = new System.Windows.Forms.MenuItem();
            this.menuItem14 = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuItem16 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItemTests = new System.Windows.Forms.MenuItem();
            this.menuItemSendTestVotes = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.lvPolls = new System.Windows.Forms.ListView();
            this.clmDescription = new System.Windows.Forms.ColumnHeader();
            this.clmStatus = new System.Windows.Forms.ColumnHeader();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItemOptions);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Exit";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItemOptions
            // 
            this.menuItemOptions.Enabled = false;
            this.menuItemOptions.MenuItems.Add(this.menuItemState);
            this.menuItemOptions.MenuItems.Add(this.menuItemResults);
            this.menuItemOptions.MenuItems.Add(this.menuItemProperties);
            this.menuItemOptions.MenuItems.Add(this.menuItemPrizeDraw);
            this.menuItemOptions.MenuItems.Add(this.menuItem2);
            this.menuItemOptions.MenuItems.Add(this.menuItem11);
            this.menuItemOptions.MenuItems.Add(this.menuItem14);
            this.menuItemOptions.MenuItems.Add(this.menuItem10);
            this.menuItemOptions.MenuItems.Add(this.menuItem16);
            this.menuItemOptions.Text = "Options";
            // 
            // menuItemState
            // 
            this.menuItemState.Text = "PollState";
            this.menuItemState.Click += new System.EventHandler(this.menuItemState_Click);
            // 
            // menuItemResults
            // 
            this.menuItemResults.Text = "Results [Action]";
            this.menuItemResults.Click += new System.EventHandler(this.menuItemResults_Click);
            // 
            // menuItemProperties
            // 
            this.menuItemProperties.Text = "Properties";
            this.menuItemProperties.Click += new System.EventHandler(this.menuItemProperties_Click);
            // 
            // menuItemPrizeDraw
            // 
            this.menuItemPrizeDraw.Text = "Prize Draw";
            this.menuItemPrizeDraw.Click += new System.EventHandler(this.menuItemPrizeDraw_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.MenuItems.Add(this.menuItemVotes);
            this.menuItem2.MenuItems.Add(this.menuItemSettings);
            this.menuItem2.Text = "View By";
            // 
            // menuItemVotes
            // 
            this.menuItemVotes.Checked = true;
            this.menuItemVotes.Text = "Votes";
            this.menuItemVotes.Click += new System.EventHandler(this.menuItemVotes_Click);
            // 
            // menuItemSettings
            // 
            this.menuItemSettings.Text = "Status";
            this.menuItemSettings.Click += new System.EventHandler(this.menuItemSettings_Click);
            // 
            // menuItem11
            // 
            this.menuItem11.MenuItems.Add(this.menuItem12);
            this.menuItem11.MenuItems.Add(this.menuItem7);
            this.menuItem11.MenuItems.Add(this.menuItem13);
            this.menuItem11.Text = "Data";
            // 
            // menuItem12
            // 
            this.menuItem12.Text = "Export Poll to Excel";
            this.menuItem12.Click += new System.EventHandler(this.menuItemExportToExcel_Click);
            // 
            // menuItem13
            // 
            this.menuItem13.Text = "Clear Poll Results";
            this.menuItem13.Click += new System.EventHandler(this.menuItemClearPollData_Click);
            // 
            // menuItem14
            // 
            this.menuItem14.Text = "Information";
            this.menuItem14.Click += new System.EventHandler(this.menuItemStatistics_Click);
            // 
            // menuItem10
            // 
            this.menuItem10.Text = "-";
            // 
            // menuItem16
            // 
            this.menuItem16.MenuItems.Add(this.menuItem4);
            this.menuItem16.MenuItems.Add(this.menuItem8);
            this.menuItem16.MenuItems.Add(this.menuItemTests);
            this.menuItem16.MenuItems.Add(this.menuItem5);
            this.menuItem16.MenuItems.Add(this.menuItem9);
            this.menuItem16.MenuItems.Add(this.menuItem3);
            this.menuItem16.Text = "SMS Voter";
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "Version Check";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Text = "Configure";
            this.menuItem8.Click += new System.EventHandler(this.menuItemSMSVoterConfig_Click);
            // 
            // menuItemTests
            // 
            this.menuItemTests.MenuItems.Add(this.menuItemSendTestVotes);
            this.menuItemTests.MenuItems.Add(this.menuItem6);
            this.menuItemTests.Text = "Tests";
            // 
            // menuItemSendTestVotes
            // 
            this.menuItemSendTestVotes.Text = "Send SMS Votes";
            this.menuItemSendTestVotes.Click += new System.EventHandler(this.menuItemSendTestVotes_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Text = "Write Test Votes";
            this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Text = "About";
            this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "Help";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            // 
            // lvPolls
            // 
            this.lvPolls.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lvPolls.Columns.Add(this.clmDescription);
            this.lvPolls.Columns.Add(this.clmStatus);
            this.lvPolls.Enabled = false;
            this.lvPolls.Font = new System.Drawing.Font("Segoe Condensed", 9F, System.Drawing.FontStyle.Bold);
            this.lvPolls.FullRowSelect = true;
            this.lvPolls.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvPolls.Location = new System.Drawing.Point(0, 0);
            this.lvPolls.Name = "lvPolls";
            this.lvPolls.Size = new System.Drawing.Size(176, 180);
            this.lvPolls.TabIndex = 0;
            this.lvPolls.View = System.Windows.Forms.View.Details;
            this.lvPolls.SelectedIndexChanged += new System.EventHandler(this.lvPolls_SelectedIndexChanged);
            this.lvPolls.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.lvPolls_KeyPress);
            this.lvPolls.GotFocus += new System.EventHandler(this.lvPolls_GotFocus);
            // 
            // clmDescription
            // 
            this.clmDescription.Text = "Poll: Description";
            this.clmDescription.Width = 134;
            // 
            // clmStatus
            // 
            this.clmStatus.Text = "Votes";
            this.clmStatus.Width = 40;
            // 
            // menuItem7
            // 
            this.menuItem7.Text = "Export all Polls to Excel";
            this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
            // 
            // menuItem9
            // 
            this.menuItem9.Text = "Change Log";
            this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.lvPolls);
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.Name = "FrmMain";
            this.Text = "SMS Voter 2.0";
            this.Closed += new System.EventHandler(this.ClosePollDB);
            this.Resize += new System.EventHandler(this.FrmMain_Resize);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Returns the PollConfig
        /// </summary>
        public static DomPoll PollConfig {
            get {
                return pollConfig;
            }
        }

        /// <summary>
        /// Returns the SystemConfig
        /// </summary>
        public static DomConfig SystemConfig {
            get {
                return systemConfig;
            }
        }

        /// <summary>
        /// Returns the current form
        /// </summary>
        public static FrmMain MainForm {
            get {
                return mainForm;
            }
        }

        /// <summary>
        /// Changes the main form between showing column 1 poll description and column 2 the status or votes
        /// </summary>
        private ViewMode CurrentViewMode {
            get {
                return this.currentViewMode;
            }
            set {
                this.currentViewMode = value;
                // The enum name becomes the column header, e.g. "Votes" or "Status".
                lvPolls.Columns[1].Text = this.CurrentViewMode.ToString();
                switch (this.currentViewMode) {
                    case ViewMode.Votes:
                        menuItemResults.Text = "Results [Action]";
                        menuItemProperties.Text = "Properties";
                        break;
                    case ViewMode.Status:
                        menuItemResults.Text = "Results";
                        menuItemProperties.Text = "Properties [Action]";
                        break;
                }
                // Every row is refreshed, because the second column changes meaning with the view.
                for (int i = 0; i < lviResult.Length; i++)
                    this.UpdateStatus(i);
            }
        }

        /// <summary>
        /// Determines whether the SMS Votes Database is open or not
        /// </summary>
        public static bool DBOpened {
            get {
                return FrmMain.dbOpened;
            }
            set {
                FrmMain.dbOpened = value;
            }
        }

        /// <summary>
        /// Enables the <see cref="menuItemOptions"/> menu
        /// </summary>
        private void DoEnableOptionsMenu() {
            menuItemOptions.Enabled = true;
            lvPolls.Enabled = true;
            lvPolls.Focus();
        }

        /// <summary>
        /// Enables the options menu allowing the SMS Votes Database to be manipulated
        /// </summary>
        public void EnableOptionsMenu() {
            // Invoke lets callers on other threads enable the menu safely.
            this.Invoke(new UpdateMenuOption(this.DoEnableOptionsMenu));
        }

        public void InitPollCount(int pollId) {
            // The row update is marshalled with Invoke, so callers on other threads can use it.
            this.Invoke(this.updateStatusDelegate, new object[] { pollId });
        }

        /// <summary>
        /// Updates the <see cref="lvPolls"/> with the current votes or status information
        /// </summary>
        /// <param name="pollId">Poll Identifier to Update</param>
        public void UpdateStatus(int pollId) {
            // When the list is enabled but not focused, for example while a dialog is showing, the
            // refresh is skipped. lvPolls_GotFocus later refreshes every row. While the list is
            // still disabled during start-up, updates always go through.
            if (!lvPolls.Focused && lvPolls.Enabled) return;
            // Used to refresh just the votes rather than entire poll list
            lock (updateLock) {
                switch (this.CurrentViewMode) {
                    case ViewMode.Votes:
                        lviResult[pollId].SubItems[1].Text = pollConfig.VoteStatus(pollId);
                        break;
                    case ViewMode.Status:
                        lviResult[pollId].SubItems[1].Text = PollConfig.GetPollStats(pollId);
                        break;
                }
            }
        }

        /// <summary>
        /// Displays the Polls
        /// </summary>
        private void ShowPollsSP() {
            lvPolls.Items.Clear();
            for (int i = 0; i < lviResult.Length; i++) {
                // Items are created once and kept in lviResult, so later updates can address a row
                // by poll id.
                if (lviResult[i] == null)
                    lviResult[i] = new ListViewItem(pollConfig.GetDescription(i));
                lviResult[i].SubItems.Add(pollConfig.VoteStatus(i));
                lvPolls.Items.Add(lviResult[i]);
            }
            // Set initial Focus
            lviResult[0].Selected = true;
            lviResult[0].Focused = true;
        }

        private void UpdatePoll(int pollId, string description) {
            lviResult[pollId].Text = description;
            // if VoteStatus not visible - fill this in
            this.UpdateStatus(pollId);
        }

        /// <summary>
        /// Starts the Interceptor that catch validates and processes incoming SMS messages
        /// </summary>
        private void InitInterceptor() {
            // With the filter off, no MessageCondition is set. Every incoming SMS is then
            // intercepted and deleted, and each one is treated as a possible vote.
            if (systemConfig.FilterEnabled) {
                msgCondition.Property = MessageProperty.Body;
                msgCondition.ComparisonType = MessagePropertyComparisonType.StartsWith;
                msgCondition.ComparisonValue = systemConfig.FilterChar;
                smsProcessor.MessageCondition = msgCondition;
            }
            smsProcessor.MessageReceived += new MessageInterceptorEventHandler(SMSProcessor_MessageReceived);
        }

        /// <summary>
        /// Allows concurrent SMS processing by the <see cref="smsProcessor"/>
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">A <see cref="MessageInterceptorEventArgs"/> collection of argument passed into the event</param>
        private void SMSProcessor_MessageReceived(object sender, MessageInterceptorEventArgs e) {
            // allow serialized concurrency
            lock (lockObject) {
                try {
                    theSMS = (SmsMessage)e.Message;
                    // Both branches hand over a body whose first character gets dropped. That is
                    // the filter character when filtering is on and the added "_" when it is off,
                    // so the poll id is always the second character of the string passed on.
                    if (systemConfig.FilterEnabled) {
                        // vote filtering enabled - send sms message to HandleIncomingSMS method
                        HandleIncomingSMS(theSMS.From.Address, theSMS.Body, theSMS.Received);
                    } else {
                        // vote filtering is disabled - prefix sms message with char _ and send to HandleIncomingSMS method
                        HandleIncomingSMS(theSMS.From.Address, "_" + theSMS.Body, theSMS.Received);
                    }
                } catch {
                    // Any exception while reading or handling the message, including a failed cast
                    // to SmsMessage, is counted as an invalid message rather than stopping the
                    // interceptor.
                    pollConfig.IncrememtInvalidMessagesSent();
                }
            }
        }

        /// <summary>
        /// Validates and processes a incoming SMS message
        /// </summary>
        /// <param name="CID">Sender phone number</param>
        /// <param name="smsMessage">SMS message</param>
        /// <param name="timeSent">SMS TimeSent</param>
        private void HandleIncomingSMS(string CID, string smsMessage, DateTime timeSent) {
            // This is why it all happens - we have a new SMS 
            cleanedMessage = clean.Replace(smsMessage.Substring(1), string.Empty);
            // The cleaned text has the first character removed and every non-word character
            // stripped. For example "#3b great!" becomes "3bgreat", so spaces and punctuation in a
            // comment never reach validation.
            if (!pollConfig.IsValidPollDataFormat(cleanedMessage)) {
                pollConfig.IncrememtInvalidMessagesSent();
                return;
            }
            // Subtracting 48 turns a digit character into its value, so '7' (code 55) gives poll
            // id 7. The result is only a valid poll id (0-9) when the first character is a digit.
            currentPollID = cleanedMessage[0] - 48;
            // The score is upper-cased, so "3b" and "3B" count as the same vote.
            currentScore = cleanedMessage.Substring(1, 1).ToUpper()[0];
            // The unstripped message, still carrying its filter character or "_" prefix, is what
            // gets checked and stored. The cleaned form is used only for the poll id and score.
            if (pollConfig.IsPollOpenAndValidScore(currentPollID, currentScore, smsMessage)) {
                // A vote can arrive before the database-opening thread finishes. That thread is
                // boosted and joined so the write below never runs against an unopened database.
                if (!dbOpened) {
                    t.Priority = ThreadPriority.AboveNormal;
                    t.Join();
                }
                DBHelper.WriteVoteToDB(currentPollID, currentScore, CID, timeSent, smsMessage);
                // This handler runs off the form's thread, so the list refresh has to be
                // marshalled with Invoke.
                this.Invoke(this.updateStatusDelegate, new object[] { currentPollID });
            } else {
                pollConfig.IncrememtInvalidMessagesSent();
            }
        }

        /// <summary>
        /// Closes Log file and Votes database
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void ClosePollDB(object sender, EventArgs e) {
            // wait for DB if it is open
            t.Join();
            // This runs only after the opening thread has finished, so the database is never
            // closed while it is still being opened.
            DBHelper.CloseVotesDB();
            pollConfig.CloseLogFile();
            smsProcessor.Dispose();
        }

        /// <summary>
        /// Closes the SMS Votes database and shuts down the SMS Voter app
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void menuItem1_Click(object sender, EventArgs e) {
            // Pending paint messages are processed before the modal box appears.
            Application.DoEvents();
            // Button2 makes No the default, so an accidental Enter does not stop vote collection.
            DialogResult res = MessageBox.Show("If you exit this application then SMS Votes will not be collected!!\n\nAre you sure you want to exit?", "Exit",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (res == DialogResult.Yes) {
                // Closing needs an open database, so a still-running opener is boosted and waited
                // for first.
                if (!dbOpened) {
                    t.Priority = ThreadPriority.AboveNormal;
                    t.Join();
                }
                DBHelper.CloseVotesDB();
                pollConfig.CloseLogFile();
                smsProcessor.Dispose();
                Application.Exit();
            }
        }

        /// <summary>
        /// Shows the help information
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void menuItem3_Click(object sender, EventArgs e) {
            if (systemConfig.FilterEnabled) {
                MessageBox.Show(string.Format("Valid SMS votes must start with a '{0}' else the vote will be " +
                    "ignored!!  \n\nThe next character must be a numeric POLL ID (0-9) followed immediately by one SCORE " +
                    "character.  This can be " +
                    "followed by an optional comment up to 250 characters.  \n\nPolls can be Opened or Closed by pressing " +
                    "the corrosponding key on the key pad TWICE!!", systemConfig.FilterChar));
            } else {
                MessageBox.Show("All SMS Messages received are consider to be potential votes!!\n\nThe first character " +
                      "must be a numeric POLL ID (0-9) followed immediately by one SCORE " +
                      "character.  This can be " +
                      "followed by an optional comment up to 250 characters.  \n\nPolls can be Opened or Closed by pressing " +
                      "the corrosponding key on the key pad TWICE!!");
            }
        }

       /// <summary>
        /// Shows the SMS Voter Build Number
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void menuItem5_Click(object sender, EventArgs e) {
            MessageBox.Show(string.Format("Build Number: {0}\n\nAuthor: Sam Porter\n\nBlog:http://blogs.example/sporter \n\n" +
                "Disclaimer: No liability Accepted", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()));
        }

        /// <summary>
        /// Sets the form caption
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void frmMain_Load(object sender, EventArgs e) {
            this.Text = SmsVoterVersion;
        }

        /// <summary>
        /// Display the Poll results in a dialog form
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void menuItemResults_Click(object sender, EventArgs e) {
            ShowPollResults();
        }


        /// <summary>
        /// Show the poll results Syupports menuItemResults and ListView Enter Key 
        /// </summary>
        private void ShowPollResults() {
            try {
                if (!ItemSelected()) return;
                int pollID = lvPolls.SelectedIndices[0];
                using (FrmResults frm = new FrmResults(pollID, this.randomDraw)) {
                    // The results form is already constructed at this point, but the wait happens
                    // before it is shown. The dialog therefore never displays while the database
                    // is still opening.
                    if (!dbOpened) {
                        t.Priority = ThreadPriority.AboveNormal;
                        t.Join();
                    }
                    frm.ShowDialogEx(this);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Starts the SMSVoter Configuration
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void menuItemSMSVoterConfig_Click(object sender, EventArgs e) {
            using (FrmCfgSmsVoter frm = new FrmCfgSmsVoter()) {
                frm.ShowDialogEx(this);
                // The configuration dialog can change TestsEnabled, so the menu state is read
                // again after it closes.
                this.menuItemTests.Enabled = systemConfig.TestsEnabled;
                lvPolls.Focus();
            }
        }

        /// <summary>
        /// Displays the Poll's properties
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void menuItemProperties_Click(object sender, EventArgs e) {
            ShowProperties();
        }

 
        /// <summary>
        /// Show properties supports menuItemProperties and List View Return key
        /// </summary>
        private void ShowProperties() {
            if (!ItemSelected()) return;
            int pollId = lvPolls.SelectedIndices[0];
            // This is only a warning: the settings dialog still opens when votes exist.
            if (PollConfig.GetVoteCount(pollId) != 0) {
                MessageBox.Show("Warning: There are votes recorded for this poll.\n\n" +
                    "Consider Exporting/Deleting Poll Results before changing this poll's settings", "Warning", MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                }
            using (PollSettings frm = new PollSettings(pollId)) {
                frm.ShowDialogEx(this);
            }
            UpdatePoll(pollId, PollConfig.GetDescription(pollId));
            // The prize draw is unavailable for anonymous polls. This setting can change in the
            // dialog above, so it is re-read here.
            this.menuItemPrizeDraw.Enabled = !pollConfig.GetAnonymous(pollId);
        }

        /// <summary>
        /// Checks that a list item is selected
        /// </summary>
        /// <returns>True if an item is selected, otherwise False</returns>
        private bool ItemSelected() {
            if (lvPolls.SelectedIndices.Count == 0) {
                MessageBox.Show("No Poll Selected", "Select", MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }
            // This keeps the selection inside the ten poll slots before it is used as a poll id.
            if (lvPolls.SelectedIndices[0] < 0 || lvPolls.SelectedIndices[0] >= lviResult.Length) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Performs a version check
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void menuItem4_Click(object sender, EventArgs e) {
            MessageBox.Show(new VersionCheck(
                System.Reflection.Assembly.GetExecutingAssembly()).ToString(), "Version Check", MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Changes the View to Votes
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void menuItemVotes_Click(object sender, EventArgs e) {
            // A click on the view already checked is ignored, so the rows are not refreshed for
            // nothing.
            if (menuItemVotes.Checked)
                return;
            this.CurrentViewMode = ViewMode.Votes;
            menuItemVotes.Checked = true;
            menuItemSettings.Checked = false;
        }

        /// <summary>
        /// Changes the View to Show Status
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void menuItemSettings_Click(object sender, EventArgs e) {
            if (menuItemSettings.Checked)
                return;
            this.CurrentViewMode = ViewMode.Status;
            menuItemVotes.Checked = false;
            menuItemSettings.Checked = true;
        }

        /// <summary>
        /// Allows users to close and open polls using the keypad
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void lvPolls_KeyPress(object sender, KeyPressEventArgs e) {
            if (!lvPolls.Enabled) return;
            // Enter does whatever the current view marks as "[Action]": results in Votes view,
            // properties in Status view.
            if (e.KeyChar == '\r') {
                // return pressed show results
                switch (currentViewMode) {
                    case ViewMode.Votes:
                        ShowPollResults();
                        break;
                    case ViewMode.Status:
                        ShowProperties();
                        break;
                }
                return;
            }
            if (e.KeyChar >= '0' && e.KeyChar <= '9') {
                // '5' minus 48 gives poll id 5.
                int keyNumber = e.KeyChar - 48;
                // The same digit pressed twice in a row toggles that poll's open state. The value
                // is then reset, so a third press starts a new pair. Keys other than digits do not
                // clear a pending digit.
                if (previousKeyPress == keyNumber) {
                    pollConfig.ChangePollStatus(keyNumber);
                    UpdateStatus(keyNumber);
                    previousKeyPress = 999;
                } else {
                    previousKeyPress = keyNumber;
                }
            }
            return;
        }

        /// <summary>
        /// Refreshes the Poll list ready for display
        /// </summary>
        private void RefreshStatus() {
            for (int i = 0; i < lviResult.Length; i++)
                UpdateStatus(i);
        }

        /// <summary>
        /// little trick to ensure ListView is not updated by the arrival of a SMS when its not displayed
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void lvPolls_GotFocus(object sender, System.EventArgs e) {
            this.RefreshStatus();
        }

        /// <summary>
        /// Event that handles selection of an item on the ListView
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void lvPolls_SelectedIndexChanged(object sender, EventArgs e) {
            // SelectedIndexChanged also fires when the selection is cleared, leaving no index to
            // read.
            if (lvPolls.SelectedIndices.Count == 0) return;
            menuItemState.Text = pollConfig.GetPollState(lvPolls.SelectedIndices[0]) ? "Close Poll" : "Open Poll";
            this.menuItemPrizeDraw.Enabled = !pollConfig.GetAnonymous(lvPolls.SelectedIndices[0]);
        }

        /// <summary>
        /// Changes the Open Status of the selected menu
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void menuItemState_Click(object sender, EventArgs e) {
            if (!ItemSelected()) return; // just incase someone has disabled the menu
            int selectedItem = lvPolls.SelectedIndices[0];
            pollConfig.ChangePollStatus(selectedItem); // toggle the poll state just the logical opposite of the current state
            UpdateStatus(selectedItem);
            menuItemState.Text = pollConfig.GetPollState(selectedItem) ? "Close Poll" : "Open Poll";
        }

        /// <summary>
        /// Exports the current poll results to Excel
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void menuItemExportToExcel_Click(object sender, EventArgs e) {
            Export();
        }

        /// <summary>
        /// Conducts confirmation dialog and deletes all votes for a poll
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void menuItemClearPollData_Click(object sender, EventArgs e) {
            if (!ItemSelected()) return;
            int selectedItem = lvPolls.SelectedIndices[0];
            if (!ConfirmClearPoll(selectedItem)) return;
            Application.DoEvents();
            GloveboxLib.Platform.Cursor = true;
            DBHelper.ClearVotesByPoll(selectedItem);
            GloveboxLib.Platform.Cursor = false;
            UpdateStatus(lvPolls.SelectedIndices[0]);

        }

        /// <summary>
        /// Confirms that you want to delete the votes for a poll before doing so
        /// </summary>
        /// <param name="pollId">Poll ID to delete</param>
        /// <returns>True if confirmed, else False</returns>
        private bool ConfirmClearPoll(int pollId) {
            StringBuilder sb = new StringBuilder(100);
            sb.Append("Please confirm you wish to delete all the votes for poll ");
            sb.Append(pollId);
            sb.Append("?");
            return (MessageBox.Show(sb.ToString(), "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2) == DialogResult.Yes);
        }

        /// <summary>
        /// Export poll votes to Excel compatable .csv file
        /// </summary>
        private void Export() {
            int records = 0;
            if (!ItemSelected()) return;
            int selectedItem = lvPolls.SelectedIndices[0];
            Application.DoEvents();
            GloveboxLib.Platform.Cursor = true;
            records = DBHelper.ExportDataByPollID(selectedItem);
            GloveboxLib.Platform.Cursor = false;
            // A negative count means the export did not complete, and no summary is shown.
            if (records < 0) return;
            MessageBox.Show(string.Format("{0} data records exported to {1}ExportPoll{2}.csv", records.ToString(), 
                SystemConfig.MyDocumentsPath, selectedItem.ToString()));
        }


        /// <summary>
        /// Sends test messages
        /// </summary>
        /// <param name="sender">The sender of the request</param>
        /// <param name="e">Contains the event data</param>
        private void menuItemSendTestVotes_Click(object sender, EventArgs e) {
            this.SendTestMessages();
        }

        /// <summary>
        /// Sends test sms votes to specified numner to check that the system is working as expected
        /// </summary>
        private void SendTestMessages() {
            if (!ItemSelected()) return;
            int pollId = lvPolls.SelectedIndices[0];
            try {
                // Only the first configured test number is used.
                if (string.IsNullOrEmpty(systemConfig.TestPhoneNumbers[0])) {
                    MessageBox.Show("No test phone number defined - see Config SMS Voter", "Test Messages",
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    return;
                }
                SendTestMessage stm = new SendTestMessage(systemConfig.TestPhoneNumbers[0]);
                stm.Send(pollId, pollConfig.GetPollValidatorTestString(pollId), "This is a test message please ignore");
            } catch {
                MessageBox.Show("Problem sending test messages.");
            }
        }

        private void menuItemStatistics_Click(object sender, EventArgs e) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(150);
            if (systemConfig.FilterEnabled) {
                sb.Append(String.Format("Vote format: {0}PSComment", systemConfig.FilterChar));
                sb.Append("\nWhere:\n");
                sb.Append(systemConfig.FilterChar);
                sb.Append(" = Vote Filter\n");
            } else {
                sb.Append("Vote format:\n\nPSComment");
                sb.Append("\nWhere:\n");
            }
            sb.Append("P = Poll number\nS = Valid Score Character");
            sb.Append("\nComment = Comment");
            sb.Append("\n\n Invalid Messages Recieved: ");
            sb.Append(pollConfig.InvalidMessages.ToString());
            MessageBox.Show(sb.ToString(), "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                MessageBoxDefaultButton.Button1);
        }

        private void FrmMain_Resize(object sender, EventArgs e) {
            // Nothing is re-laid out when the list already matches the form size.
            if (lvPolls.Width == this.Width && lvPolls.Height == this.Height) return;
            lvPolls.Width = this.Width;
            lvPolls.Height = this.Height;
            // With a width of 176 this gives 176*3/4-2 = 130 for the description column and 176/4
            // = 44 for the status column.
            lvPolls.Columns[0].Width = this.Width * 3 / 4 - 2;
            lvPolls.Columns[1].Width = this.Width / 4;
            lvPolls.Focus();
        }

        private void menuItemPrizeDraw_Click(object sender, EventArgs e) {
            try {
                if (!ItemSelected()) return;
                int pollId = lvPolls.SelectedIndices[0];
                new PrizeDraw(FrmMain.PollConfig, pollId, null, randomDraw);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void menuItem6_Click(object sender, EventArgs e) {
            if (!ItemSelected()) return;
            int pollId = lvPolls.SelectedIndices[0];
            SendTestMessage stm = new SendTestMessage();
            stm.WriteTestRecords(pollId, pollConfig.GetPollValidatorTestString(pollId));
        }

        private void menuItem7_Click(object sender, EventArgs e) {
            ExportAll();
        }

        private void ExportAll() {
            int records = 0;
            Application.DoEvents();
            GloveboxLib.Platform.Cursor = true;
            records = DBHelper.ExportAllDataToCSV();
            GloveboxLib.Platform.Cursor = false;
            if (records < 0) return;
            MessageBox.Show(string.Format("{0} data records exported to {1}ExportPollAll.csv", records.ToString(), 
                SystemConfig.MyDocumentsPath));
        }

        private void menuItem9_Click(object sender, EventArgs e) {
            MessageBox.Show("Version 2.1 April 2007\n" +
                 "Fixed Excel Exporter\n" +
                 "Added Export All\n\n" +
                 "Version 2.0 Feb 2007\n" +
                 "Main Release", "Change Log", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Votes is 0, so a new form starts in Votes view, matching menuItemVotes being checked in
        /// the designer.
        /// </summary>
        private enum ViewMode : int {
            Votes,
            Status
        }

        /// <summary>
        /// These delegates let EnableOptionsMenu and the vote handlers call back onto the form's
        /// thread through Invoke.
        /// </summary>
        public delegate void UpdateMenuOption();
        public delegate void UpdateStatusHandler(int pollId);
    }
}
