/*
 * Checks that system settings and poll definitions survive a save and a fresh read from
 * SMSVoter.xml and Polls.xml, and that absent entries read back as defaults. Each round trip
 * writes through one object and then reads through a new DomConfig or DomPoll built from the file,
 * so the check cannot pass on values held only in memory. The dialog tests drive the Properties
 * and Configure menus and read the message boxes back from Shown in the order they appeared. They
 * then confirm the outcome in memory, in the XML file and in the poll list.
 */
using System.IO;
using System.Windows.Forms;
using GloveboxLib;
using Xunit;

namespace SmsVoter.Tests
{
    /// <summary>
    /// The settings and polls kept in SMSVoter.xml and Polls.xml, and the dialogs that change them.
    /// </summary>
    public class SettingsTest : ProgramTest
    {
        [Fact]
        public void SettingsSavedAreReadBackAndMissingOnesGiveTheirDefaults()
        {
            // The first read expects the default for each of the six settings. The second object
            // is built from the saved file, so only values written by SaveConfigData can reach it.
            DomConfig config = new DomConfig(State.appDir, "SMSVoter.xml");
            Assert.Equal(new object[] { true, "?", "+14250010001", false, false, true },
                new object[] { config.FilterEnabled, config.FilterChar, config.TestPhoneNumbers[0], config.TestsEnabled, config.LogBadVote, config.UseStorageCard });
            config.FilterEnabled = false;
            config.FilterChar = "#";
            config.TestPhoneNumbers[0] = "+447700900123";
            config.TestsEnabled = true;
            config.LogBadVote = true;
            config.UseStorageCard = false;
            config.SaveConfigData();

            DomConfig read = new DomConfig(State.appDir, "SMSVoter.xml");
            Assert.Equal(new object[] { false, "#", "+447700900123", true, true, false },
                new object[] { read.FilterEnabled, read.FilterChar, read.TestPhoneNumbers[0], read.TestsEnabled, read.LogBadVote, read.UseStorageCard });
        }

        [Fact]
        public void PollsSavedAreReadBackAndMissingAttributesGiveTheirDefaults()
        {
            DefinePoll(2, "YN", false, Poll.RecordMode.firstVoteWins);
            FrmMain.PollConfig.SetPollOpened(2, false);
            FrmMain.PollConfig.SavePollConfig();
            // Putting a bare Poll element before the closing tag adds poll 5 as the last child
            // with only its id, so every other attribute must come from the reader's fallbacks.
            File.WriteAllText(Path.Combine(State.appDir, "Polls.xml"),
                File.ReadAllText(Path.Combine(State.appDir, "Polls.xml")).Replace("</Polls>", "<Poll PollId=\"5\" /></Polls>"));

            DomPoll read = new DomPoll(State.appDir, "Polls.xml");
            // In the stats letters, poll 2 was closed with SetPollOpened and shows C where the
            // open poll 4 shows O. Its firstVoteWins mode shows F where multiple votes show M.
            Assert.Equal(new object[] { "2: Poll 2", "CFI", "YN", "ABC" },
                new object[] { read.GetDescription(2), read.GetPollStats(2), read.GetValidationRule(2), read.GetValidationTestString(2) });
            Assert.Equal(new object[] { "5: ", "CMA", null },
                new object[] { read.GetDescription(5), read.GetPollStats(5), read.GetValidationRule(5) });
            // Poll 3 was never defined, so the reader returns null rather than an empty entry.
            Assert.Null(read.GetPollInfo(3));
        }

        [Fact]
        public void PropertiesRefuseNoVoteModeAndAnEmptyCustomRuleAndSaveTheRuleCleaned()
        {
            Select(4);
            Click(Main, "menuItemProperties", dialog =>
            {
                Assert.Equal("Poll Name", Field<TextBox>(dialog, "txtDescription").Text);
                Assert.Equal("1-9", Field<ComboBox>(dialog, "cmbValidationRule").SelectedItem);
                Assert.Equal(ComboBoxStyle.DropDownList, Field<ComboBox>(dialog, "cmbValidationRule").DropDownStyle);
                Field<TextBox>(dialog, "txtDescription").Text = "Best song";
                Field<CheckBox>(dialog, "chkAnonymous").Checked = false;
                Field<CheckBox>(dialog, "chkLastVoteWins").Checked = false;
                // Both record-mode boxes are cleared, so this OK is refused with the record-type
                // message and the dialog stays open.
                Click(dialog, "menuItem1", Ok);
                // Index 0 is the custom-rule entry; with txtValidationRule still empty, the next
                // OK is refused too.
                Field<ComboBox>(dialog, "cmbValidationRule").SelectedIndex = 0;
                Click(dialog, "menuItem1", Ok);
                Field<TextBox>(dialog, "txtValidationRule").Text = "a-c!";
                // The typed rule is stored upper-cased with the stray '!' dropped, so "a-c!"
                // becomes "A-C".
                Click(dialog, "menuItem1");
            });
            Assert.Equal("No Vote Record Type selected. Defaulted to 'Multiple Votes'", Shown[0]);
            Assert.Equal("Validation rule must be selected or a custom validator must be entered", Shown[1]);
            DomPoll saved = new DomPoll(State.appDir, "Polls.xml");
            // The M in "OMI" shows the record mode fell back to multiple votes, as the first
            // message said.
            Assert.Equal(new object[] { "4: Best song", "A-C", "OMI" },
                new object[] { saved.GetDescription(4), saved.GetValidationRule(4), saved.GetPollStats(4) });
            Assert.Equal("4: Best song", Field<ListView>(Main, "lvPolls").Items[4].Text);

            Click(Main, "menuItemProperties", dialog =>
            {
                // Reopening the dialog shows the saved custom rule in its cleaned form.
                Assert.Equal(0, Field<ComboBox>(dialog, "cmbValidationRule").SelectedIndex);
                Assert.Equal("A-C", Field<TextBox>(dialog, "txtValidationRule").Text);
                Click(dialog, "menuItem5");
            });
        }

        [Fact]
        public void PropertiesWarnOfVotesThenDeleteThePoll()
        {
            DefinePoll(4, "A-C", false, Poll.RecordMode.multivote);
            FrmMain.PollConfig.SavePollConfig();
            Vote(4, 'A', "+441");
            Select(4);
            // The warning about recorded votes is answered with Ok, and menuItem4 then deletes the
            // poll.
            Click(Main, "menuItemProperties", Ok, dialog => Click(dialog, "menuItem4"));
            Assert.StartsWith("Warning: There are votes recorded for this poll.", Shown[0]);
            Assert.Null(FrmMain.PollConfig.GetPollInfo(4));
            Assert.Null(new DomPoll(State.appDir, "Polls.xml").GetPollInfo(4));
            // The deleted poll's row stays in the list, reduced to its number.
            Assert.Equal("4: ", Field<ListView>(Main, "lvPolls").Items[4].Text);
        }

        [Fact]
        public void ConfigureRefusesTheFilterWithNoCharacterThenSavesAndTakesEffectOnRestart()
        {
            Click(Main, "menuItem8", dialog =>
            {
                Field<TextBox>(dialog, "txtFilterChar").Text = "";
                // The filter is still enabled with no character, so this OK is refused.
                Click(dialog, "menuItem1", Ok);
                Field<CheckBox>(dialog, "chkFilterEnabled").Checked = false;
                Field<CheckBox>(dialog, "chkTestButons").Checked = true;
                Click(dialog, "menuItem1", Ok);
            });
            Assert.Equal("If Filter Enabled then you must specify a filter character!!", Shown[0]);
            Assert.StartsWith("You must restart \"SMS Voter\"", Shown[1]);
            // The test menu is enabled at once, while the filter change waits for a restart.
            Assert.True(Field<MenuItem>(Main, "menuItemTests").Enabled);

            Restart();
            Assert.False(FrmMain.SystemConfig.FilterEnabled);
            DefinePoll(3, "A-C", false, Poll.RecordMode.multivote);
            // With the filter off, a message that lacks the filter character still counts as a
            // vote for A in poll 3, and the trailing text is ignored.
            Deliver("+447700900123", "3A nice");
            Assert.Equal(1, DBHelper.GetVoteCountByPollScore(3, "A"));
        }
    }
}
