/*
 * Checks the vote counts, results window, prize draw, export and clearing of the votes database.
 * Each test starts from the fresh program and empty working folder that ProgramTest sets up. Votes
 * are written straight through DBHelper.WriteVoteToDB, skipping the message path. Menu items are
 * pressed with Click, whose handlers answer each dialog or message box in the order it opens, so
 * message box texts are read back from Shown in that same order.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SmsVoter.Tests
{
    /// <summary>
    /// The votes database (through the SQL Server Compact replacement), and the jobs that read it.
    /// </summary>
    public class DatabaseTest : ProgramTest
    {
        [Fact]
        public void EachVoteModeKeepsTheVotesItShould()
        {
            // The three polls differ only in mode, so each count below shows how that mode treats
            // the same three votes.
            DefinePoll(1, "A-C", false, Poll.RecordMode.firstVoteWins);
            DefinePoll(2, "A-C", false, Poll.RecordMode.lastVoteWins);
            DefinePoll(3, "A-C", false, Poll.RecordMode.multivote);
            foreach (int poll in new[] { 1, 2, 3 })
            {
                // Phone +441 votes twice, A then B, and +442 once; the repeat from one phone is
                // what separates the modes.
                Vote(poll, 'A', "+441");
                Vote(poll, 'B', "+441");
                Vote(poll, 'B', "+442");
            }
            // Expected counts traced: firstVoteWins keeps +441's A and +442's B (2), lastVoteWins
            // keeps +441's B in place of its A plus +442's B (2), and multivote keeps all three
            // (3).
            Assert.Equal(new[] { 2, 2, 3 }, new[] { DBHelper.GetVoteCountByPoll(1), DBHelper.GetVoteCountByPoll(2), DBHelper.GetVoteCountByPoll(3) });
            // The A left in poll 1 shows that the first vote was kept, while poll 2 has none
            // because the later B replaced it.
            Assert.Equal(1, DBHelper.GetVoteCountByPollScore(1, "A"));
            Assert.Equal(0, DBHelper.GetVoteCountByPollScore(2, "A"));
            Assert.Equal(2, DBHelper.GetVoteCountByPollScore(3, "B"));
            // PollConfig's counts are expected to agree with the database counts above.
            Assert.Equal(new[] { 2, 2, 3 }, new[] { FrmMain.PollConfig.GetVoteCount(1), FrmMain.PollConfig.GetVoteCount(2), FrmMain.PollConfig.GetVoteCount(3) });
        }

        [Fact]
        public void ResultsCountEachScoreMostFirstAndRefresh()
        {
            // An anonymous poll, so the prize draw is expected to stay off even though it has
            // votes.
            DefinePoll(1, "A-C", true, Poll.RecordMode.multivote);
            Vote(1, 'A', "+441");
            Vote(1, 'B', "+442");
            Vote(1, 'B', "+443");
            Select(1);
            Click(Main, "menuItemResults", results =>
            {
                ListView scores = Field<ListView>(results, "lvResults");
                // Rows are expected most votes first: B with 2 ahead of A with 1, with the score
                // in the first column and the count in the second.
                Assert.Equal(new[] { "B", "2", "A", "1" }, new[] { scores.Items[0].Text, scores.Items[0].SubItems[1].Text, scores.Items[1].Text, scores.Items[1].SubItems[1].Text });
                Assert.False(Field<MenuItem>(results, "menuItemPrizeDraw").Enabled);
                // Return in the list is the other way into a prize draw; an empty Shown means no
                // message box opened.
                Press(scores, '\r');
                Assert.Empty(Shown);   // no prize draw by Return either, as the poll is anonymous
                // A vote added while the results window is open is expected after menuItem1 is
                // clicked, raising the rows to 3.
                Vote(1, 'C', "+444");
                Click(results, "menuItem1");
                Assert.Equal(3, scores.Items.Count);
                Click(results, "menuAutoRefresh");
                Assert.True(Field<Timer>(results, "RefreshData").Enabled);
                Click(results, "menuItem2");
            });
        }

        [Fact]
        public void PrizeDrawDrawsFromThePollOrFromTheSelectedScore()
        {
            // Not anonymous, so the draw is allowed.
            DefinePoll(1, "A-C", false, Poll.RecordMode.multivote);
            Vote(1, 'A', "+441");
            Vote(1, 'B', "+442");
            Vote(1, 'B', "+443");
            Select(1);
            Click(Main, "menuItemPrizeDraw", Ok);
            // The pattern admits any of the three votes, because the draw picks one: vote 1 to 3,
            // phone +441 to +443, score A or B.
            Assert.Matches(@"^P1: Poll 1\n\nTotal Votes: 3\nWinning Vote: [123]\nPhone: \+44[123]\nScore: [AB]$", Shown[0]);

            Click(Main, "menuItemResults", results =>
            {
                // Selecting the top row, B with two votes, limits the draw to that score, which
                // gives 2 in total and phone +442 or +443.
                Field<ListView>(results, "lvResults").Items[0].Selected = true;
                Click(results, "menuItemPrizeDraw", Ok);
                Click(results, "menuItem2");
            });
            Assert.Matches(@"Total Votes: 2\nWinning Vote: [12]\nPhone: \+44[23]\nScore: B$", Shown[1]);
        }

        [Fact]
        public void PrizeDrawIsOnlyForPollsThatAreNotAnonymous()
        {
            DefinePoll(1, "A-C", true, Poll.RecordMode.multivote);
            DefinePoll(2, "A-C", false, Poll.RecordMode.multivote);
            Select(1);
            Assert.False(Field<MenuItem>(Main, "menuItemPrizeDraw").Enabled);
            Select(2);
            Assert.True(Field<MenuItem>(Main, "menuItemPrizeDraw").Enabled);
        }

        [Fact]
        public void ExportWritesThePollOrAllPollsToCsvInMyDocuments()
        {
            // Poll 8 is anonymous; its expected CSV row has the phone left blank.
            DefinePoll(7, "A-C", false, Poll.RecordMode.multivote);
            DefinePoll(8, "A-C", true, Poll.RecordMode.multivote);
            DateTime sent = new DateTime(2007, 4, 1, 12, 30, 0);
            // The comment holds quotes, a comma and a semicolon, and the expected line shows all
            // three removed, so the comment stays one CSV field.
            DBHelper.WriteVoteToDB(7, 'A', "+441", sent, "?7A \"great\", thanks;");
            DBHelper.WriteVoteToDB(8, 'B', "+442", sent, "?8B");
            string poll7 = FrmMain.SystemConfig.MyDocumentsPath + "ExportPoll7.csv";
            string all = FrmMain.SystemConfig.MyDocumentsPath + "ExportPollAll.csv";
            try
            {
                Select(7);
                // menuItem12 exports the selected poll and menuItem7 all polls; each answers one
                // message box.
                Click(Main, "menuItem12", Ok);
                Click(Main, "menuItem7", Ok);
                Assert.Equal("1 data records exported to " + poll7, Shown[0]);
                Assert.Equal("2 data records exported to " + all, Shown[1]);
                // The date column is compared with the DateTime's default string form, so it
                // follows the current culture's format.
                Assert.Equal(new[] { "Poll ID, Score, Phone, Vote Date, Comments", "7,A,+441," + sent + ",?7A great thanks" },
                    File.ReadAllLines(poll7));
                Assert.Equal(new[] { "Poll ID, Score, Phone, Vote Date, Comments", "7,A,+441," + sent + ",?7A great thanks", "8,B,," + sent + ",?8B" },
                    File.ReadAllLines(all));
            }
            finally
            {
                // These files sit in the documents folder outside WorkDir, so they are removed
                // here even when an assertion fails.
                File.Delete(poll7);
                File.Delete(all);
            }
        }

        [Fact]
        public void ClearPollResultsDeletesThePollsVotesOnceConfirmed()
        {
            DefinePoll(1, "A-C", false, Poll.RecordMode.multivote);
            DefinePoll(2, "A-C", false, Poll.RecordMode.multivote);
            Vote(1, 'A', "+441");
            Vote(2, 'A', "+441");
            Select(1);
            // Answering No must leave the vote in place.
            Click(Main, "menuItem13", Answer(DialogResult.No));
            Assert.Equal(1, DBHelper.GetVoteCountByPoll(1));
            // Yes clears only the selected poll; poll 2's vote must survive.
            Click(Main, "menuItem13", Yes);
            Assert.Equal(0, DBHelper.GetVoteCountByPoll(1));
            Assert.Equal(0, FrmMain.PollConfig.GetVoteCount(1));
            Assert.Equal(1, DBHelper.GetVoteCountByPoll(2));
        }
    }
}
