/*
 * Produces test votes for a poll in one of two ways. WriteTestRecords writes every character of a
 * score string straight to the database 100 times, under random phone numbers, and reports the
 * write rate. Send sends every character as a real SMS to the single recipient set in the
 * constructor. Both paths first ask for confirmation in a Yes/No dialog and show the busy cursor
 * while they run. The parameterless constructor leaves phoneNumber null and adds no recipient.
 */
using System;
using System.Text;
using Microsoft.WindowsMobile.PocketOutlook;
using GloveboxLib;
using System.Windows.Forms;
using System.Data.SqlServerCe;

namespace SmsVoter
{
    class SendTestMessage
    {
        string phoneNumber;
        SmsMessage testMessage = new SmsMessage();
        Random rndPhoneNumber = new Random();

        internal SendTestMessage (string phoneNumber)
        {
            // A null or empty number shows a message and returns, so no recipient is added to the
            // message.
            if (string.IsNullOrEmpty(phoneNumber))
            {
                MessageBox.Show("No phone number selected, try again");
                return;
            }
            this.phoneNumber = phoneNumber;
            using (Recipient r = new Recipient(phoneNumber))
            {
                testMessage.To.Add(r);
            }
        }

        internal SendTestMessage()
        {
        }

        internal void WriteTestRecords(int pollId, string scoreOptions)
        {
            try
            {
                if (!ConfirmWrite(pollId, scoreOptions))
                    return;
                Platform.Cursor = true;
                int vc = scoreOptions.Length;
                int votes = 0;
                DateTime dt = DateTime.Now;
                // TickCount is in milliseconds and is read before and after the loops, so the
                // timing covers both the database writes and DoEvents.
                int startTime = Environment.TickCount;
                // This loop is left in or the elapsed time will be skewed //
                for (int i = 0; i <100; i++)
                {
                    for (int j = 0; j <vc; j++)
                    {
                       // Next(40000, 60000) yields a number from 40000 to 59999, so each test vote
                       // gets a made-up five-digit phone number.
                       DBHelper.WriteVoteToDB(pollId, scoreOptions[j], this.rndPhoneNumber.Next(40000, 60000).ToString(), dt, "This is a test record"); // Write to database
                        votes++;
                        // Lets the UI process pending events during the long loop.
                        Application.DoEvents();
                    }
                }
                int endTime = Environment.TickCount;
                double elapsedSecs = ((double)(endTime - startTime)) / 1000;
                // Divides the number of writes by the elapsed seconds. For example, a score string
                // "12345" gives 500 writes, and 2500 ms gives 2.5 s and 200.00 writes per second.
                double recordSpeed = votes / elapsedSecs;
                Platform.Cursor = false;
                MessageBox.Show(String.Format("Performance Summary:\n\nTime: {0}(Secs)\nMessages written: {1}\nMsgs written/Sec: {2}",
                    elapsedSecs.ToString(), votes.ToString(), recordSpeed.ToString ("n2")));
           }
            catch
            {
                MessageBox.Show("Problem writing test messages");
            }
            finally
            {
                // Runs on success, on an exception and when the user answers No, so the busy
                // cursor is always cleared.
                Platform.Cursor = false;
            }
        }

        internal void Send(int pollId, string scoreOptions, string messageToSend)
        {
            int vc = scoreOptions.Length;
            // ready to send, SMS message started
            int votes = 0;
            try
            {
                if (!ConfirmSend(pollId, scoreOptions))
                    return;
                Platform.Cursor = true;
                using (OutlookSession session = new OutlookSession())
                {
                    for (int i = 0; i < vc; i++)
                    {
                        // The body follows the format IsValidPollDataFormat expects, with the poll
                        // id followed by one score character. Poll 3, score '5' and text " hi"
                        // give "35 hi". When filtering is on, the filter character comes first,
                        // giving "#35 hi" for a filter character "#".
                        if (FrmMain.SystemConfig.FilterEnabled)
                            this.testMessage.Body = String.Format("{0}{1}{2}{3}",
                            FrmMain.SystemConfig.FilterChar, pollId.ToString(), scoreOptions[i], messageToSend);
                        else
                            this.testMessage.Body = String.Format("{0}{1}{2}", pollId.ToString(), scoreOptions[i], messageToSend);
                        session.SmsAccount.Send(this.testMessage);
                        votes++;
                        Application.DoEvents();
                    }
                }
                Platform.Cursor = false;
                MessageBox.Show(votes + " SMS Vote Messages sent.");
            }
            catch
            {
                Platform.Cursor = false;
                // Shows how many messages went out before the failure, because the earlier ones
                // are real and cannot be recalled.
                MessageBox.Show("Problem sending test messages. " + votes.ToString() + " sent.", "Test Messages",
                MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }

        private bool ConfirmSend(int pollId, string scoreOptions)
        {
            StringBuilder sb = new StringBuilder(150);
            sb.Append("Each character in this sequence \"");
            sb.Append(scoreOptions);
            sb.Append("\" will be sent as seperate REAL SMS votes to phone number " + phoneNumber);
            sb.Append(".\n\nThis is a total of ");
            sb.Append(scoreOptions.Length);
            sb.Append(" messages and could be expensive!!\n\nDo you want to send?");
            // Real messages cost money, so the default button is No (Button2); in ConfirmWrite the
            // default is Yes.
            return MessageBox.Show(sb.ToString(), "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button2) == DialogResult.Yes;
        }

        private bool ConfirmWrite(int pollId, string scoreOptions)
        {
            StringBuilder sb = new StringBuilder(150);
            sb.Append("Each character in this sequence \"");
            sb.Append(scoreOptions);
            sb.Append("\" will be written directly to the SMS Voter Database 100 times for poll ");
            sb.Append(pollId);
            sb.Append(".\n\nThis will be a total of ");
            sb.Append(scoreOptions.Length * 100);
            sb.Append(" votes submitted.\n\nDo you want to start the test?");
            return MessageBox.Show(sb.ToString(), "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1) == DialogResult.Yes;
        }
    }
}
