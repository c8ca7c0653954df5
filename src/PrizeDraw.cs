using System;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlServerCe;

namespace SmsVoter
{
    /// <summary>
    /// All work happens in the constructor: it counts the votes, draws one at random and shows the
    /// result in a message box.
    /// </summary>
    class PrizeDraw
    {
        DomPoll polls;
        int pollId;
        string score;
        Random randomDraw;
        WinningData win = new WinningData();

        public PrizeDraw(DomPoll polls, int pollId, string score, Random randomDraw)
        {
            this.polls = polls;
            this.pollId = pollId;
            this.score = score;
            this.randomDraw = randomDraw;
            GetWinnersDetails();
            ShowWinnerDetails();
        }

        // ---------------------- Private Methods ---------------------- //

        private void ShowWinnerDetails()
        {
            StringBuilder sb = new StringBuilder(100);
            sb.Append("P");
            sb.Append(polls.GetDescription(pollId));
            sb.Append("\n\nTotal Votes: ");
            sb.Append(win.TotalRows);
            sb.Append("\nWinning Vote: ");
            sb.Append(win.WinningRow);
            sb.Append("\nPhone: ");
            sb.Append(win.WinningNumber);
            sb.Append("\nScore: ");
            sb.Append(win.WinningScore);
            MessageBox.Show(sb.ToString());
        }

        private void GetWinnersDetails()
        {
            int counter = 0;

            // A null score draws from every vote in the poll. Any other score draws only from
            // votes with that score.
            if (score == null)                                      // This is to enable this class to be used for getting winners by poll or by poll and score
            {
                win.TotalRows = DBHelper.GetVoteCountByPoll(pollId);
            }
            else
            {
                win.TotalRows = DBHelper.GetVoteCountByPollScore(pollId, score);
            }

            // With no votes the draw is skipped. The message still shows, with row 0 and an empty
            // phone and score.
            if (win.TotalRows == 0)  // No records for this poll, drawing not possible
            {
                return;
            } 
           
            // The upper bound of Next is exclusive, so this picks from 1 to TotalRows. For
            // example, 5 votes gives 1 to 5.
            win.WinningRow = randomDraw.Next(1, win.TotalRows + 1);  // Choose a row from the total voters for this poll, zero not permitted

            SqlCeDataReader rdr;
            if (score == null)                                      // This is to enable this class to be used for getting winners by poll or by poll and score
            {
                rdr = DBHelper.GetWinningRecord(pollId);             // Get a reader containing the detail of all votes for this poll
            }
            else
            {
                rdr = DBHelper.GetWinningRecord(pollId, score);
            }

            // The loop reads WinningRow records, so row 3 means three reads and the reader ends on
            // the third record. The reader must return at least TotalRows records.
            counter = win.WinningRow;                                           // Store the winning row number in "counter" - count down to winner
            do                                                      // Countdown to winning record
            {
                rdr.Read();                                         // Read the next record
                counter--;
            } while (counter >0);                                         // When counter has reached zero, the winning row has been read
            // Column 0 of the record is the phone number and column 1 is the score.
            win.WinningNumber = rdr.GetString(0);         // Get the phone number and score from the winning record
            win.WinningScore = rdr.GetString(1);
            rdr.Dispose();
        }
    }
    
    public class WinningData
    {
        string winningNumber = string.Empty;
        string winningScore = string.Empty;
        int winningRow = 0;
        int totalRows = 0;

        public string WinningNumber
        {
            get { return winningNumber; }
            set { winningNumber = value; }
        }
        public string WinningScore
        {
            get { return winningScore; }
            set { winningScore = value; }
        }
        public int WinningRow
        {
            get { return winningRow; }
            set { winningRow = value; }
        }
        public int TotalRows
        {
            get { return totalRows; }
            set { totalRows = value; }
        }
    }
}
