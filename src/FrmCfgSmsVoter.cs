/*
 * Settings dialog for the SMS voter: on load it copies FrmMain.SystemConfig values into the
 * controls, Done validates them, writes them back and saves the configuration, and Cancel closes
 * without saving. Changes to the filter settings or the storage location are stored at once, but
 * the form only warns that a restart is needed for them to take effect.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SmsVoter
{
    public class FrmCfgSmsVoter : GloveboxLib.MasterForm
    {
        public FrmCfgSmsVoter()
        {
            InitializeComponent();
            // Hides the control box, leaving the Done and Cancel menu items to close the form.
            this.ControlBox = false;
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            // The form stays open when Save rejects the input.
            if (Save())
            {
                this.Close();
            }

        }

        private bool Save()
        {
            bool restartNeeded = false;

            // An enabled filter needs a character; nothing is saved on this path.
            if (this.chkFilterEnabled.Checked && string.IsNullOrEmpty(this.txtFilterChar.Text))
            {
                MessageBox.Show("If Filter Enabled then you must specify a filter character!!");
                return false;
            }

            // Old and new values are compared before anything is overwritten, so the warning shows
            // only when one of these three fields actually changed.
            if (this.txtFilterChar.Text.CompareTo(FrmMain.SystemConfig.FilterChar) != 0 ||
                FrmMain.SystemConfig.FilterEnabled != chkFilterEnabled.Checked ||
                FrmMain.SystemConfig.UseStorageCard != chkUseStorageCard.Checked)
            {
                restartNeeded = true;
            }


            FrmMain.SystemConfig.FilterEnabled = this.chkFilterEnabled.Checked;
            FrmMain.SystemConfig.FilterChar = string.Empty;
            // Only the first character is kept, e.g. "#a" is stored as "#"; an empty box stores an
            // empty string.
            if (this.txtFilterChar.Text.Length > 0)
            {
                FrmMain.SystemConfig.FilterChar = this.txtFilterChar.Text.Substring(0, 1);
            }
            // Only the first test phone number is edited by this form.
            FrmMain.SystemConfig.TestPhoneNumbers[0] = this.txtPhone0.Text;

            FrmMain.SystemConfig.TestsEnabled = this.chkTestButons.Checked;
            FrmMain.SystemConfig.LogBadVote = this.chkEnableLogging.Checked;
            FrmMain.SystemConfig.UseStorageCard = this.chkUseStorageCard.Checked;
            // Persists the whole configuration after all fields are copied.
            FrmMain.SystemConfig.SaveConfigData();

            if (restartNeeded)
            {
                MessageBox.Show("You must restart \"SMS Voter\" for changes to Filter Enabled, Filter Character or Poll Data Storage Location to take effect.", "Restart", 
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }

            return true;
        }

        


        private void frmCfgSMSVoter_Load(object sender, EventArgs e)
        {
            this.SuspendLayout();

            // The controls start from the current config, so fields the user leaves alone are
            // written back unchanged on Done.
            this.chkFilterEnabled.Checked = FrmMain.SystemConfig.FilterEnabled;
            this.txtFilterChar.Text = FrmMain.SystemConfig.FilterChar;

            this.txtPhone0.Text = FrmMain.SystemConfig.TestPhoneNumbers[0];

            this.chkTestButons.Checked = FrmMain.SystemConfig.TestsEnabled;
            this.chkEnableLogging.Checked = FrmMain.SystemConfig.LogBadVote;
            this.chkUseStorageCard.Checked = FrmMain.SystemConfig.UseStorageCard;

            this.ResumeLayout(false);

        }

        private void menuItemCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }



        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.CheckBox chkFilterEnabled;
        private GloveboxLib.ControlEx.FieldText txtFilterChar;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkTestButons;
        private System.Windows.Forms.CheckBox chkEnableLogging;
        private System.Windows.Forms.CheckBox chkUseStorageCard;
        private System.Windows.Forms.Panel TestCtrl;
        private System.Windows.Forms.Label label1;


        private GloveboxLib.ControlEx.FieldNumeric txtPhone0;
        private System.Windows.Forms.Label label6;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.chkFilterEnabled = new System.Windows.Forms.CheckBox();
            this.txtFilterChar = new GloveboxLib.ControlEx.FieldText();
            this.label2 = new System.Windows.Forms.Label();
            this.chkTestButons = new System.Windows.Forms.CheckBox();
            this.chkEnableLogging = new System.Windows.Forms.CheckBox();
            this.chkUseStorageCard = new System.Windows.Forms.CheckBox();
            this.TestCtrl = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.txtPhone0 = new GloveboxLib.ControlEx.FieldNumeric();
            this.label6 = new System.Windows.Forms.Label();
            this.TestCtrl.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Done";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Cancel";
            this.menuItem2.Click += new System.EventHandler(this.menuItemCancel_Click);
            // 
            // chkFilterEnabled
            // 
            this.chkFilterEnabled.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.chkFilterEnabled.Location = new System.Drawing.Point(3, 32);
            this.chkFilterEnabled.Name = "chkFilterEnabled";
            this.chkFilterEnabled.Size = new System.Drawing.Size(165, 18);
            this.chkFilterEnabled.TabIndex = 2;
            this.chkFilterEnabled.Text = "Filter Enabled (Restart)";
            // 
            // txtFilterChar
            // 
            this.txtFilterChar.Location = new System.Drawing.Point(3, 4);
            this.txtFilterChar.Name = "txtFilterChar";
            this.txtFilterChar.Size = new System.Drawing.Size(16, 20);
            this.txtFilterChar.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
            this.label2.Location = new System.Drawing.Point(20, 6);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(148, 18);
            this.label2.Text = "Filter Char (Restart)";
            // 
            // chkTestButons
            // 
            this.chkTestButons.Location = new System.Drawing.Point(3, 24);
            this.chkTestButons.Name = "chkTestButons";
            this.chkTestButons.Size = new System.Drawing.Size(161, 18);
            this.chkTestButons.TabIndex = 5;
            this.chkTestButons.Text = "Enable Test Buttons";
            // 
            // chkEnableLogging
            // 
            this.chkEnableLogging.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.chkEnableLogging.Location = new System.Drawing.Point(3, 56);
            this.chkEnableLogging.Name = "chkEnableLogging";
            this.chkEnableLogging.Size = new System.Drawing.Size(165, 18);
            this.chkEnableLogging.TabIndex = 3;
            this.chkEnableLogging.Text = "Enable Logging";
            // 
            // chkUseStorageCard
            // 
            this.chkUseStorageCard.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.chkUseStorageCard.Location = new System.Drawing.Point(3, 80);
            this.chkUseStorageCard.Name = "chkUseStorageCard";
            this.chkUseStorageCard.Size = new System.Drawing.Size(165, 18);
            this.chkUseStorageCard.TabIndex = 4;
            this.chkUseStorageCard.Text = "Use Storage Card (Restart)";
            // 
            // TestCtrl
            // 
            this.TestCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TestCtrl.Controls.Add(this.label1);
            this.TestCtrl.Controls.Add(this.txtPhone0);
            this.TestCtrl.Controls.Add(this.label6);
            this.TestCtrl.Controls.Add(this.chkTestButons);
            this.TestCtrl.Location = new System.Drawing.Point(4, 105);
            this.TestCtrl.Name = "TestCtrl";
            this.TestCtrl.Size = new System.Drawing.Size(168, 72);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(163, 18);
            this.label1.Text = "Test Control";
            // 
            // txtPhone0
            // 
            this.txtPhone0.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPhone0.Location = new System.Drawing.Point(89, 46);
            this.txtPhone0.Name = "txtPhone0";
            this.txtPhone0.Size = new System.Drawing.Size(75, 18);
            this.txtPhone0.TabIndex = 24;
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label6.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
            this.label6.Location = new System.Drawing.Point(3, 46);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(70, 18);
            this.label6.Text = "Test Phone #";
            // 
            // FrmCfgSmsVoter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.chkUseStorageCard);
            this.Controls.Add(this.txtFilterChar);
            this.Controls.Add(this.chkFilterEnabled);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.chkEnableLogging);
            this.Controls.Add(this.TestCtrl);
            this.Menu = this.mainMenu1;
            this.Name = "FrmCfgSmsVoter";
            this.Text = "SMSVote Config";
            this.Load += new System.EventHandler(this.frmCfgSMSVoter_Load);
            this.TestCtrl.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
