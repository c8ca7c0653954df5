/*
 * Shows one poll's scores with a vote count for each, read from the database, and refreshes them
 * by menu or by a 15-second timer. ShowResults fills the list from DBHelper on load, on Refresh
 * and on each timer tick; the timer runs only while Auto Refresh is checked and is stopped and
 * disposed when the form closes. For polls that are not anonymous, picking a score row and using
 * Prize Draw or the Enter key passes that score to PrizeDraw with the shared Random.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using GloveboxLib;
using System.Data.SqlServerCe;

namespace SmsVoter
{
	public class FrmResults : GloveboxLib.MasterForm
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItemOptions;
		private System.Windows.Forms.Timer RefreshData;
		private System.Windows.Forms.MenuItem menuAutoRefresh;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.ListView lvResults;
		private System.Windows.Forms.ColumnHeader ScoreHeader;
		private System.Windows.Forms.ColumnHeader CountHeader;
		private System.Windows.Forms.MenuItem menuItemPrizeDraw;
		/// <summary>
		/// Rows are cached here and reused on every refresh, so ShowResults fills existing
		/// ListViewItem objects; index x matches each row's position in lvResults.
		/// </summary>
		private ListViewItem [] lviResult = new ListViewItem [4*10];
		private int pollId;
		private Random randomDraw;


		public FrmResults(int pollId, Random randomDraw)
		{
			InitializeComponent();

			this.pollId = pollId;
			this.randomDraw = randomDraw;

			// Prize draws are offered only for polls that are not anonymous; lvResults_KeyPress
			// checks the same enabled flag.
			this.menuItemPrizeDraw.Enabled = !FrmMain.PollConfig.GetAnonymous(pollId);
			this.lvResults.Columns[0].Text = string.Format("Poll {0} Scores",pollId);
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			this.ShowResults();
		}

		private void frmShowVoteData_Load(object sender, System.EventArgs e)
		{
			this.ShowResults();
		}

		private void ShowResults()
		{
			int x = 0;

			// Lets pending UI messages run before the busy cursor is shown and the query starts.
			Application.DoEvents();
			Platform.Cursor = true;
			SqlCeDataReader ddr = DBHelper.GetScoreCountByPollID(pollId);

			lvResults.Items.Clear();
				
			while (ddr.Read())
			{
				if (lviResult[x] == null)
				{
					lviResult[x] = new System.Windows.Forms.ListViewItem();
				}
				// A reused row still holds its old count sub-item, so sub-items are cleared before
				// the new count is added; reader column 0 is the score text and column 1 the
				// count.
				lviResult[x].SubItems.Clear();
				lviResult[x].Text = ddr.GetString(0);
				lviResult[x].SubItems.Add(ddr.GetInt32(1).ToString());
				
				lvResults.Items.Add(lviResult[x]);
				x++;
			}
			ddr.Dispose();

			// Selecting and focusing the first row gives DoPrizeDraw and the Enter key a row to
			// act on; with no rows nothing is selected.
			if (x > 0)
			{
				lviResult[0].Selected = true;
				lviResult[0].Focused = true;
			}

			Platform.Cursor = false;
		}

		private void RefreshResults(object sender, System.EventArgs e)
		{
			ShowResults();		
		}

		private void FrmShowVoteData_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Stopping the timer before disposing it keeps Tick from calling ShowResults after the
			// form closes.
			RefreshData.Enabled = false;
			RefreshData.Dispose();
		}

		private void dataGrid1_GotFocus(object sender, System.EventArgs e)
		{
			if (menuAutoRefresh.Checked)
				RefreshData.Enabled = true;
		}

		private void dataGrid1_LostFocus(object sender, System.EventArgs e)
		{
			if (menuAutoRefresh.Checked)
				RefreshData.Enabled = false;
		}

		private void menuAutoRefresh_Click(object sender, System.EventArgs e)
		{
			this.menuAutoRefresh.Checked = !this.menuAutoRefresh.Checked;
			RefreshData.Enabled = this.menuAutoRefresh.Checked;
		}

		private void menuItemCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void FrmResults_Resize(object sender, System.EventArgs e)
		{
			if (this.lvResults.Width == this.Width && this.lvResults.Height == this.Height)
				return;

			this.lvResults.Width = this.Width;
			this.lvResults.Height = this.Height;
			// Each column takes half the width less one pixel, so a 240-pixel form gives two
			// 119-pixel columns; the early return above skips this when the size is unchanged.
			this.lvResults.Columns[0].Width = (this.Width/2)-1;
			this.lvResults.Columns[1].Width = (this.Width/2)-1;
			this.lvResults.Focus();
		}

		private bool ItemSelected()
		{
			if (lvResults.SelectedIndices.Count == 0)
			{
				MessageBox.Show("No Score Selected","Select", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);	
				return false;
			}
			return true;
		}

		private void DoPrizeDraw()
		{
			try
			{
				if (!ItemSelected())
					return;

				// The selected index addresses lviResult directly because ShowResults adds rows to
				// lvResults in the same order.
				string vote = lviResult[lvResults.SelectedIndices[0]].Text;
				new PrizeDraw(FrmMain.PollConfig, pollId, vote, randomDraw);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		private void menuItemRandomDraw_Click(object sender, System.EventArgs e)
		{
			DoPrizeDraw();	
		}

		private void lvResults_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == (char) Keys.Return && menuItemPrizeDraw.Enabled)
			{
				DoPrizeDraw();
			}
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
            this.menuItemOptions = new System.Windows.Forms.MenuItem();
            this.menuAutoRefresh = new System.Windows.Forms.MenuItem();
            this.menuItemPrizeDraw = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.RefreshData = new System.Windows.Forms.Timer();
            this.lvResults = new System.Windows.Forms.ListView();
            this.ScoreHeader = new System.Windows.Forms.ColumnHeader();
            this.CountHeader = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItemOptions);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Refresh";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItemOptions
            // 
            this.menuItemOptions.MenuItems.Add(this.menuAutoRefresh);
            this.menuItemOptions.MenuItems.Add(this.menuItemPrizeDraw);
            this.menuItemOptions.MenuItems.Add(this.menuItem2);
            this.menuItemOptions.Text = "Options";
            // 
            // menuAutoRefresh
            // 
            this.menuAutoRefresh.Text = "Auto Refresh (15 secs)";
            this.menuAutoRefresh.Click += new System.EventHandler(this.menuAutoRefresh_Click);
            // 
            // menuItemPrizeDraw
            // 
            this.menuItemPrizeDraw.Text = "Prize Draw [Action]";
            this.menuItemPrizeDraw.Click += new System.EventHandler(this.menuItemRandomDraw_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Cancel";
            this.menuItem2.Click += new System.EventHandler(this.menuItemCancel_Click);
            // 
            // RefreshData
            // 
            this.RefreshData.Interval = 15000;
            this.RefreshData.Tick += new System.EventHandler(this.RefreshResults);
            // 
            // lvResults
            // 
            this.lvResults.Columns.Add(this.ScoreHeader);
            this.lvResults.Columns.Add(this.CountHeader);
            this.lvResults.FullRowSelect = true;
            this.lvResults.Location = new System.Drawing.Point(0, 0);
            this.lvResults.Name = "lvResults";
            this.lvResults.Size = new System.Drawing.Size(176, 180);
            this.lvResults.TabIndex = 0;
            this.lvResults.View = System.Windows.Forms.View.Details;
            this.lvResults.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.lvResults_KeyPress);
            // 
            // ScoreHeader
            // 
            this.ScoreHeader.Text = "Poll Score";
            this.ScoreHeader.Width = 87;
            // 
            // CountHeader
            // 
            this.CountHeader.Text = "Count";
            this.CountHeader.Width = 87;
            // 
            // FrmResults
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.lvResults);
            this.Menu = this.mainMenu1;
            this.Name = "FrmResults";
            this.Text = "Poll Data";
            this.Resize += new System.EventHandler(this.FrmResults_Resize);
            this.Load += new System.EventHandler(this.frmShowVoteData_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmShowVoteData_Closing);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
