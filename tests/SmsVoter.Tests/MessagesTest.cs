using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SmsVoter.Tests
{
    /// <summary>
    /// Votes received as text messages through the Pocket Outlook stand-in, and the test votes sent or written.
    /// </summary>
    public class MessagesTest : ProgramTest
    {
        [Fact]
        public void AVoteReceivedIsCountedAndStored()
        {
            DefinePoll(3, "A-C", false, Poll.RecordMode.multivote);
            // Lower-case 'a' is expected to count as score A.
            Deliver("+447700900123", "?3a nice");
            Assert.Equal(1, FrmMain.PollConfig.GetVoteCount(3));
            Assert.Equal(1, DBHelper.GetVoteCountByPollScore(3, "A"));
            Assert.Equal("1", VotesColumn(3));
        }

        [Fact]
        public void WithTheFilterOnAMessageWithoutTheFilterCharacterIsLeftAlone()
        {
            DefinePoll(3, "A-C", false, Poll.RecordMode.multivote);
            string file = Receive("+447700900123", "3A see you at eight");
            // A fixed wait spanning several 250 ms polls replaces Deliver, which would time out
            // because the file never goes away.
            Thread.Sleep(1000);
            Application.DoEvents();
            Assert.True(File.Exists(file));
            Assert.Equal(0, FrmMain.PollConfig.GetVoteCount(3));
            // Not even an invalid message is counted, since the program never received it.
            Assert.Equal(0, FrmMain.PollConfig.InvalidMessages);
        }

        [Fact]
        public void InvalidMessagesAreCountedLoggedAndShownInInformation()
        {
            DefinePoll(3, "A-C", false, Poll.RecordMode.multivote);
            DefinePoll(4, "A-C", false, Poll.RecordMode.multivote);
            // Poll 4 is defined but closed.
            FrmMain.PollConfig.SetPollOpened(4, false);
            // LogBadVote is switched on so that each rejection is written to PollErrLog.csv.
            FrmMain.SystemConfig.LogBadVote = true;
            // Each body fails one check, in the order of the expected log lines: too short,
            // non-numeric poll id, closed poll 4, D outside A-C, and undefined poll 5.
            Deliver("+44", "?3");
            Deliver("+44", "?XA");
            Deliver("+44", "?4A");
            Deliver("+44", "?3D");
            Deliver("+44", "?5A");

            Assert.Equal(0, DBHelper.GetVoteCountByPoll(3));
            Assert.Equal(5, FrmMain.PollConfig.InvalidMessages);
            // CloseLogFile runs before the read, so the lines written are in the file.
            FrmMain.PollConfig.CloseLogFile();
            string[] log = File.ReadAllLines(FrmMain.SystemConfig.SmsVotePollDataPath + @"\PollErrLog.csv");
            Assert.Equal(new[] { "SMS Msg < 2 Characters", "Poll ID Not numeric", "Poll not open", "Invalid Score", "Poll not defined" },
                log.Select(line => line.Split(',')[0]));

            Click(Main, "menuItem14", Ok);
            Assert.EndsWith("Invalid Messages Recieved: 5", Shown[0]);
        }

        [Fact]
        public void SendSmsVotesSendsOneMessagePerTestCharacterToTheTestPhone()
        {
            DefinePoll(2, "A-C", false, Poll.RecordMode.multivote);
            Select(2);
            // Yes confirms the send and Ok answers the report, so the count message is Shown[1].
            Click(Main, "menuItemSendTestVotes", Yes, Ok);
            Assert.Equal("3 SMS Vote Messages sent.", Shown[1]);
            string[] sent = Directory.GetFiles(Path.Combine("sms", "outbox")).OrderBy(f => f).ToArray();
            // The first line is the test phone, and the body is the A vote with the test text.
            Assert.Equal("+14250010001\n?2AThis is a test message please ignore\n", File.ReadAllText(sent[0]));
            Assert.Equal(3, sent.Length);

            string arrived = Path.Combine("sms", "inbox", "sent.txt");
            Directory.CreateDirectory(Path.Combine("sms", "inbox"));
            // The third sent file, the C vote, is moved back into sms/inbox, which runs it through
            // the receive path.
            File.Move(sent[2], arrived);
            PumpUntil(() => !File.Exists(arrived));
            Assert.Equal(1, DBHelper.GetVoteCountByPollScore(2, "C"));
        }

        [Fact]
        public void WriteTestVotesWritesEachTestCharacterAHundredTimes()
        {
            DefinePoll(2, "A-C", false, Poll.RecordMode.multivote);
            Select(2);
            // menuItem6 writes votes directly; 300 is the three test characters ABC a hundred
            // times each.
            Click(Main, "menuItem6", Yes, Ok);
            Assert.Contains("Messages written: 300", Shown[1]);
            Assert.Equal(100, DBHelper.GetVoteCountByPollScore(2, "B"));
            Assert.Equal(300, FrmMain.PollConfig.GetVoteCount(2));
        }

        [Fact]
        public void OpenCloseByMenuAndByTheDigitPressedTwice()
        {
            DefinePoll(2, "A-C", false, Poll.RecordMode.multivote);
            DefinePoll(3, "A-C", false, Poll.RecordMode.multivote);
            Select(2);
            // Poll 2 starts open, so this click closes it and the menu item then offers Open Poll.
            Click(Main, "menuItemState");
            Assert.False(FrmMain.PollConfig.GetPollState(2));
            Assert.Equal("Open Poll", Field<MenuItem>(Main, "menuItemState").Text);

            // The assertions expect the lone '2' to leave poll 2 closed, while '3' pressed twice
            // in a row closes poll 3.
            foreach (char key in "233")
            {
                Press(Field<ListView>(Main, "lvPolls"), key);
            }
            Assert.False(FrmMain.PollConfig.GetPollState(2));
            Assert.False(FrmMain.PollConfig.GetPollState(3));
            Assert.Equal("Closed", VotesColumn(3));
        }

        [Fact]
        public void ViewByStatusShowsStateModeAndAnonymity()
        {
            DefinePoll(2, "A-C", true, Poll.RecordMode.multivote);
            // In status view the letters read O for open, M for multivote and A for anonymous, as
            // the stats compared below bear out.
            Click(Main, "menuItemSettings");
            Assert.Equal("OMA", VotesColumn(2));
            Assert.Equal("Status", Field<ListView>(Main, "lvPolls").Columns[1].Text);
            Click(Main, "menuItemVotes");
            // With no votes, the Votes view shows the poll's rule.
            Assert.Equal("A-C", VotesColumn(2));
        }

        [Fact]
        public void VoteStatusAndPollStatsFollowTheStateAndTheCount()
        {
            DomPoll polls = FrmMain.PollConfig;
            DefinePoll(1, "YN", false, Poll.RecordMode.firstVoteWins);
            DefinePoll(2, "YN", true, Poll.RecordMode.lastVoteWins);
            Vote(2, 'Y', "+441");
            // Poll 0 is undefined and gives empty texts; poll 1 has no votes and shows its rule
            // YN, and poll 2 shows its count of 1.
            Assert.Equal(new[] { "", "YN", "1" }, new[] { polls.VoteStatus(0), polls.VoteStatus(1), polls.VoteStatus(2) });
            Assert.Equal(new[] { "", "OFI", "OLA" }, new[] { polls.GetPollStats(0), polls.GetPollStats(1), polls.GetPollStats(2) });
            // Both polls start open, so each toggle closes them. A closed poll without votes reads
            // Closed, and one with votes reads its count followed by C.
            polls.ChangePollStatus(1);
            polls.ChangePollStatus(2);
            Assert.Equal(new[] { "Closed", "1C" }, new[] { polls.VoteStatus(1), polls.VoteStatus(2) });
            Assert.Equal("CLA", polls.GetPollStats(2));
        }
    }
}
