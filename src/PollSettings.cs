/*
 * Edits one poll's settings held in the shared FrmMain.PollConfig. On load the form copies the
 * poll's description, open flag, validation rule and test string, anonymity and vote-recording
 * mode into its controls. Done runs Save, which checks and normalises the input, writes every
 * value back and calls SavePollConfig, closing the form only when Save succeeds. The three
 * vote-recording check boxes clear each other so at most one stays checked; Delete removes the
 * poll and Cancel closes without writing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Text.RegularExpressions;
using GloveboxLib;

namespace SmsVoter
{
	public class PollSettings : GloveboxLib.MasterForm
	{
		private int pollId;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.TextBox txtDescription;
		private System.Windows.Forms.CheckBox chkPollOpen;

		private System.Windows.Forms.CheckBox chkFirstVoteWins;
		private System.Windows.Forms.CheckBox chkLastVoteWins;
		private System.Windows.Forms.CheckBox chkMultiVote;
		private System.Windows.Forms.CheckBox chkAnonymous;
		private System.Windows.Forms.TextBox txtValidationRule;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox txtValidTest;
		private System.Windows.Forms.ComboBox cmbValidationRule;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.Label label1;

		public PollSettings(int pollId)
		{
			InitializeComponent();
			// With the control box hidden, the form is closed through Done, Delete or Cancel.
			this.ControlBox = false;
			this.pollId = pollId;
		}

		private void PollSettings_Load(object sender, System.EventArgs e)
		{
			this.SuspendLayout();

			// Replaces the designer's placeholder label text with this poll's number.
			this.label1.Text = "P" + pollId.ToString();
			this.txtDescription.Text = FrmMain.PollConfig.GetVoteDescription(pollId);
			this.chkPollOpen.Checked = FrmMain.PollConfig.GetPollOpened(pollId);
			// A poll with no stored rule starts on the 1-9 preset at index 1.
			if (FrmMain.PollConfig.GetValidationRule(pollId) == null)
			{
				this.cmbValidationRule.SelectedIndex = 1;
				this.txtValidationRule.Text = string.Empty;
			}
			else
			{
				string testValidRule = FrmMain.PollConfig.GetValidationRule(pollId);
				int i = 0;
				for (i=0; i<cmbValidationRule.Items.Count; i++)
				{
					if (testValidRule == cmbValidationRule.Items[i].ToString())
					{
						break;
					}
				}
				// The loop leaves i equal to the item count only when no preset matches the stored
				// rule exactly; such a rule is shown as Custom with its text in the custom box.
				// Because Save stores presets in cleaned upper-case form, a saved preset such as
				// A-Z1-9 is matched again on the next load.
				if (i == cmbValidationRule.Items.Count)
				{
					this.cmbValidationRule.SelectedIndex = (int) DomPoll.ValidationRuleIndex.Custom;
					this.txtValidationRule.Text = FrmMain.PollConfig.GetValidationRule(pollId);
				}
				else
				{
					this.cmbValidationRule.SelectedIndex = i;
					this.txtValidationRule.Text = string.Empty;
				}
			}

			this.txtValidTest.Text = FrmMain.PollConfig.GetValidationTestString(pollId);
			this.chkAnonymous.Checked = FrmMain.PollConfig.GetAnonymous(pollId);
			this.chkFirstVoteWins.Checked = FrmMain.PollConfig.GetFirstVoteWins(pollId);
			this.chkLastVoteWins.Checked = FrmMain.PollConfig.GetLastVoteWins(pollId);
			this.chkMultiVote.Checked = FrmMain.PollConfig.GetMultiVote(pollId);

			this.ResumeLayout(false);
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			if (this.Save())
			{
				Close();
			}
		}

		private void chkLastVoteWins_CheckStateChanged(object sender, System.EventArgs e)
		{
			if (this.chkLastVoteWins.Checked)
			{
				// Clearing the other boxes raises their own handlers, which do nothing for an
				// unchecked box, so the handlers never call each other back and forth.
				this.chkFirstVoteWins.Checked = this.chkMultiVote.Checked = false;
			}
		}


		private void chkFirstVoteWins_CheckStateChanged(object sender, System.EventArgs e)
		{
			if (this.chkFirstVoteWins.Checked)
			{
				this.chkLastVoteWins.Checked = this.chkMultiVote.Checked = false;
			}
		}

		private void chkMultiVote_CheckStateChanged(object sender, System.EventArgs e)
		{
			if (this.chkMultiVote.Checked)
			{
				this.chkLastVoteWins.Checked = this.chkFirstVoteWins.Checked = false;
			}
		}

		private bool Save()
		{
			Application.DoEvents();
			// Unchecking a box by hand can leave all three clear; Multiple Votes is then checked
			// and Save returns false, so the form stays open until Done is chosen again.
			if (!this.chkFirstVoteWins.Checked && !this.chkLastVoteWins.Checked && !this.chkMultiVote.Checked)
			{
				this.chkMultiVote.Checked = true;
				MessageBox.Show("No Vote Record Type selected. Defaulted to 'Multiple Votes'");
				return false;
			}

			if (this.cmbValidationRule.SelectedIndex == (int) DomPoll.ValidationRuleIndex.Custom && 
				this.txtValidationRule.Text == string.Empty)
			{
				MessageBox.Show("Validation rule must be selected or a custom validator must be entered");
				return false;
			}

			// Non-empty custom text takes precedence over the combo box; otherwise the selected
			// preset text becomes the rule.
			if (this.txtValidationRule.Text == string.Empty)
			{
				this.txtValidationRule.Text = cmbValidationRule.SelectedItem.ToString();
			}

			// The rule is cut to letters, digits and hyphens, upper-cased, written back to the
			// text box and compiled inside brackets as a character class; "a-c, 5" becomes A-C5
			// and the pattern [A-C5], while Z-A gives [Z-A], a reversed range the Regex
			// constructor rejects.
			string sValidationRule = txtValidationRule.Text;
			Regex clearRule = new Regex(@"[^a-zA-Z0-9-]");
			sValidationRule = clearRule.Replace(sValidationRule, "");
			sValidationRule = sValidationRule.ToUpper();
			string sVoteTest = "[" + sValidationRule + "]";
			txtValidationRule.Text = sValidationRule;
			try
			{
				new Regex(sVoteTest);
			}
			catch 
			{
				MessageBox.Show("Invalid Validation Rule - examples include A-Z, 1-9, ABC, ABC1-9 etc");
				return false;
			}

			// Values reach the shared configuration only after every check above has passed, and
			// SavePollConfig then persists them.
			FrmMain.PollConfig.SetVoteDescription(pollId, txtDescription.Text);
			FrmMain.PollConfig.SetPollOpened(pollId, chkPollOpen.Checked);
			FrmMain.PollConfig.SetValidationRule(pollId, txtValidationRule.Text);
			FrmMain.PollConfig.SetValidationTestString(pollId, txtValidTest.Text);
			FrmMain.PollConfig.SetAnonymous(pollId, chkAnonymous.Checked);
			FrmMain.PollConfig.SetFirstVoteWins(pollId, chkFirstVoteWins.Checked);
			FrmMain.PollConfig.SetLastVoteWins(pollId, chkLastVoteWins.Checked);
			FrmMain.PollConfig.SetMultiVote(pollId, chkMultiVote.Checked);

			FrmMain.PollConfig.SavePollConfig();

			return true;
		}

		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			FrmMain.PollConfig.DeletePoll(pollId);
			Close();
		}

		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.chkPollOpen = new System.Windows.Forms.CheckBox();
			this.chkFirstVoteWins = new System.Windows.Forms.CheckBox();
			this.chkLastVoteWins = new System.Windows.Forms.CheckBox();
			this.chkMultiVote = new System.Windows.Forms.CheckBox();
			this.chkAnonymous = new System.Windows.Forms.CheckBox();
			this.txtValidationRule = new System.Windows.Forms.TextBox();
			this.txtValidTest = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.cmbValidationRule = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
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
			this.menuItem2.MenuItems.Add(this.menuItem4);
			this.menuItem2.MenuItems.Add(this.menuItem5);
			this.menuItem2.Text = "Options";
			// 
			// menuItem4
			// 
			this.menuItem4.Text = "Delete";
			this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Text = "Cancel";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// txtDescription
			// 
			this.txtDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.txtDescription.Font = new System.Drawing.Font("Nina", 10F, System.Drawing.FontStyle.Regular);
			this.txtDescription.Location = new System.Drawing.Point(22, 4);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(144, 23);
			this.txtDescription.TabIndex = 1;
			// 
			// chkPollOpen
			// 
			this.chkPollOpen.Location = new System.Drawing.Point(4, 33);
			this.chkPollOpen.Name = "chkPollOpen";
			this.chkPollOpen.Size = new System.Drawing.Size(152, 20);
			this.chkPollOpen.TabIndex = 2;
			this.chkPollOpen.Text = "Poll Open";
			// 
			// chkFirstVoteWins
			// 
			this.chkFirstVoteWins.Location = new System.Drawing.Point(4, 61);
			this.chkFirstVoteWins.Name = "chkFirstVoteWins";
			this.chkFirstVoteWins.Size = new System.Drawing.Size(152, 20);
			this.chkFirstVoteWins.TabIndex = 3;
			this.chkFirstVoteWins.Text = "First Vote Wins";
			this.chkFirstVoteWins.CheckStateChanged += new System.EventHandler(this.chkFirstVoteWins_CheckStateChanged);
			// 
			// chkLastVoteWins
			// 
			this.chkLastVoteWins.Location = new System.Drawing.Point(4, 89);
			this.chkLastVoteWins.Name = "chkLastVoteWins";
			this.chkLastVoteWins.Size = new System.Drawing.Size(152, 20);
			this.chkLastVoteWins.TabIndex = 4;
			this.chkLastVoteWins.Text = "Last Vote Wins";
			this.chkLastVoteWins.CheckStateChanged += new System.EventHandler(this.chkLastVoteWins_CheckStateChanged);
			// 
			// chkMultiVote
			// 
			this.chkMultiVote.Location = new System.Drawing.Point(4, 117);
			this.chkMultiVote.Name = "chkMultiVote";
			this.chkMultiVote.Size = new System.Drawing.Size(152, 20);
			this.chkMultiVote.TabIndex = 5;
			this.chkMultiVote.Text = "Allow Multiple Votes";
			this.chkMultiVote.CheckStateChanged += new System.EventHandler(this.chkMultiVote_CheckStateChanged);
			// 
			// chkAnonymous
			// 
			this.chkAnonymous.Location = new System.Drawing.Point(4, 145);
			this.chkAnonymous.Name = "chkAnonymous";
			this.chkAnonymous.Size = new System.Drawing.Size(152, 20);
			this.chkAnonymous.TabIndex = 6;
			this.chkAnonymous.Text = "Voting is Anonymous";
			// 
			// txtValidationRule
			// 
			this.txtValidationRule.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.txtValidationRule.Location = new System.Drawing.Point(103, 201);
			this.txtValidationRule.Name = "txtValidationRule";
			this.txtValidationRule.Size = new System.Drawing.Size(63, 22);
			this.txtValidationRule.TabIndex = 8;
			// 
			// txtValidTest
			// 
			this.txtValidTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.txtValidTest.Location = new System.Drawing.Point(103, 230);
			this.txtValidTest.Name = "txtValidTest";
			this.txtValidTest.Size = new System.Drawing.Size(63, 22);
			this.txtValidTest.TabIndex = 9;
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.label2.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
			this.label2.Location = new System.Drawing.Point(4, 206);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 18);
			this.label2.Text = "Custom Rule";
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.label3.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
			this.label3.Location = new System.Drawing.Point(4, 235);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(78, 18);
			this.label3.Text = "Validation Test";
			// 
			// cmbValidationRule
			// 
			this.cmbValidationRule.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.cmbValidationRule.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbValidationRule.Items.Add("");
			this.cmbValidationRule.Items.Add("1-9");
			this.cmbValidationRule.Items.Add("1-5");
			this.cmbValidationRule.Items.Add("0-9");
			this.cmbValidationRule.Items.Add("0-5");
			this.cmbValidationRule.Items.Add("YN");
			this.cmbValidationRule.Items.Add("YNM");
			this.cmbValidationRule.Items.Add("LMH");
			this.cmbValidationRule.Items.Add("ABCDEFGH");
			this.cmbValidationRule.Items.Add("A-Z");
			this.cmbValidationRule.Items.Add("A-Z1-9");
			this.cmbValidationRule.Items.Add("A-Z345");
			this.cmbValidationRule.Items.Add("ABCDEF3-8");
			this.cmbValidationRule.Location = new System.Drawing.Point(103, 173);
			this.cmbValidationRule.Name = "cmbValidationRule";
			this.cmbValidationRule.Size = new System.Drawing.Size(63, 22);
			this.cmbValidationRule.TabIndex = 7;
			// 
			// label4
			// 
			this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.label4.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
			this.label4.Location = new System.Drawing.Point(4, 177);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 18);
			this.label4.Text = "Validation Rule";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Segoe Condensed", 10F, System.Drawing.FontStyle.Regular);
			this.label1.Location = new System.Drawing.Point(3, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(18, 18);
			this.label1.Text = "P8";
			// 
			// PollSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			this.ClientSize = new System.Drawing.Size(169, 180);
			this.Controls.Add(this.cmbValidationRule);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.chkPollOpen);
			this.Controls.Add(this.chkFirstVoteWins);
			this.Controls.Add(this.chkLastVoteWins);
			this.Controls.Add(this.chkMultiVote);
			this.Controls.Add(this.chkAnonymous);
			this.Controls.Add(this.txtValidationRule);
			this.Controls.Add(this.txtValidTest);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label4);
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "PollSettings";
			this.Text = "Poll Settings";
			this.Load += new System.EventHandler(this.PollSettings_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
