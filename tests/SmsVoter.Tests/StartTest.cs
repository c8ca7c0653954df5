/*
 * Checks the program's startup and its main menu items. Startup creates the poll database and
 * fills a list of ten polls, reloading vote counts from the database. Exit asks for confirmation
 * and then stops taking votes. The About-style items each show one message box.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SmsVoter.Tests
{
    public class StartTest : ProgramTest
    {
        [Fact]
        public void StartCreatesTheDatabaseAndEnablesTheOptionsMenu()
        {
            Assert.True(File.Exists(FrmMain.SystemConfig.SmsVotePollDataPath + @"\PollData.sdf"));
            ListView polls = Field<ListView>(Main, "lvPolls");
            Assert.True(polls.Enabled);
            Assert.Equal(10, polls.Items.Count);
            // Undefined polls show only their number.
            Assert.Equal("3: ", polls.Items[3].Text);
        }

        [Fact]
        public void StartReadsEachPollsVoteCountFromTheDatabase()
        {
            DefinePoll(6, "A-C", false, Poll.RecordMode.multivote);
            FrmMain.PollConfig.SavePollConfig();
            Vote(6, 'A', "+441");
            Vote(6, 'B', "+442");
            // Restarting makes the counts come from the database rather than from memory.
            Restart();
            Assert.Equal(2, FrmMain.PollConfig.GetVoteCount(6));
            Assert.Equal("2", VotesColumn(6));
        }

        [Fact]
        public void ExitAsksFirstThenStopsTakingVotes()
        {
            // Answering No keeps the form open.
            Click(Main, "menuItem1", Answer(DialogResult.No));
            Assert.False(Main.IsDisposed);
            Click(Main, "menuItem1", Yes);
            PumpUntil(() => !Main.Visible);
            string file = Receive("+441", "?1A");
            // The short wait gives a running receiver time to act; the file still existing shows
            // the message was not consumed.
            System.Threading.Thread.Sleep(600);
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void VersionCheckAboutChangeLogAndHelpEachShowAMessageBox()
        {
            Click(Main, "menuItem4", Ok);
            Click(Main, "menuItem5", Ok);
            Click(Main, "menuItem9", Ok);
            Click(Main, "menuItem3", Ok);
            // Shown holds the message boxes in click order.
            Assert.StartsWith("SmsVoter 2.1.0.0", Shown[0]);
            Assert.StartsWith("Build Number: 2.1.0.0", Shown[1]);
            Assert.StartsWith("Version 2.1 April 2007", Shown[2]);
            Assert.StartsWith("Valid SMS votes must start with a '?'", Shown[3]);
        }
    }
}
