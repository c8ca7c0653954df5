/*
 * Base class for the UI tests. Each test gets a fresh temporary working folder, with the settings
 * files beside the program deleted, and a started FrmMain. Helpers define polls, write votes
 * directly, drop message files into sms/inbox, select rows and reach private controls through
 * reflection. Click presses a menu item while a WinForms timer hands each newly opened form to a
 * queued handler, because a modal dialog blocks the calling thread; Answer records the message box
 * text into Shown. Parallel runs are switched off, since every test changes the process's current
 * folder and shares static program state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using GloveboxLib;
using SmsVoter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmsVoter.Tests
{
    /// <summary>
    /// Starts SMS Voter as Program.Main does, in a working folder of its own with no settings saved,
    /// and drives its window: menu clicks, and the dialogs and message boxes they open.
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        /// <summary>
        /// A GUID keeps each test's folder apart; the relative sms paths resolve under it.
        /// </summary>
        protected readonly string WorkDir = Path.Combine(Path.GetTempPath(), "smsvoter-" + Guid.NewGuid());
        protected readonly List<string> Shown = new List<string>();   // the texts of the message boxes answered
        protected FrmMain Main;

        protected ProgramTest()
        {
            Directory.CreateDirectory(WorkDir);
            Directory.SetCurrentDirectory(WorkDir);
            // With these deleted, each start sees no saved polls or settings.
            File.Delete(Path.Combine(State.appDir, "Polls.xml"));
            File.Delete(Path.Combine(State.appDir, "SMSVoter.xml"));
            Main = Start();
        }

        public void Dispose()
        {
            // A test may already have closed the window.
            if (!Main.IsDisposed)
            {
                Main.Close();
                Main.Dispose();
            }
            // WorkDir is left first so that it is no longer the current folder when it is deleted.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(WorkDir, true);
        }

        protected static FrmMain Start()
        {
            // DBOpened is static and would carry over from the previous test's program, so it is
            // reset before the new form can set it.
            FrmMain.DBOpened = false;
            FrmMain form = new FrmMain();
            form.Show();
            // Start returns only once the database is open and menuItemOptions is enabled;
            // PumpUntil fails after 20 seconds otherwise.
            PumpUntil(() => FrmMain.DBOpened && Field<MenuItem>(form, "menuItemOptions").Enabled);
            return form;
        }

        protected void Restart()
        {
            Main.Close();
            Main.Dispose();
            Main = Start();
        }

        /// <summary>
        /// Every poll gets the test string ABC; recordMode is set on the object that GetPollInfo
        /// returns.
        /// </summary>
        internal static void DefinePoll(int pollId, string rule, bool anonymous, Poll.RecordMode mode)
        {
            FrmMain.PollConfig.SetVoteDescription(pollId, "Poll " + pollId);
            FrmMain.PollConfig.SetPollOpened(pollId, true);
            FrmMain.PollConfig.SetValidationRule(pollId, rule);
            FrmMain.PollConfig.SetValidationTestString(pollId, "ABC");
            FrmMain.PollConfig.SetAnonymous(pollId, anonymous);
            FrmMain.PollConfig.GetPollInfo(pollId).recordMode = mode;
        }

        protected static void Vote(int pollId, char score, string phone)
        {
            // The comment mimics a message body: '?', then the poll id, then the score.
            DBHelper.WriteVoteToDB(pollId, score, phone, DateTime.Now, "?" + pollId + score + " comment");
        }

        /// <summary>
        /// Moves a text message into sms/inbox whole, as the radio would; returns its file.
        /// </summary>
        protected static string Receive(string from, string body)
        {
            string inbox = Path.Combine("sms", "inbox");
            string file = Path.Combine(inbox, Guid.NewGuid() + ".txt");
            Directory.CreateDirectory(inbox);
            // The message is written under another name outside sms/inbox and then moved in, so
            // the polling interceptor never reads a half-written file.
            File.WriteAllText("message.tmp", from + "\n" + body + "\n");
            File.Move("message.tmp", file);
            return file;
        }

        /// <summary>
        /// Receives a text message and waits until the program has taken it.
        /// </summary>
        protected static void Deliver(string from, string body)
        {
            string file = Receive(from, body);
            // In Take the file is deleted only after the handler returns, so its absence means the
            // vote was handled. A message left alone never goes away, and this would time out.
            PumpUntil(() => !File.Exists(file));
        }

        protected void Select(int pollId)
        {
            ListView polls = Field<ListView>(Main, "lvPolls");
            polls.SelectedIndices.Clear();
            // Items are indexed by poll id, so row n is poll n; DoEvents lets the selection change
            // reach the form.
            polls.Items[pollId].Selected = true;
            Application.DoEvents();
        }

        protected string VotesColumn(int pollId)
        {
            return Field<ListView>(Main, "lvPolls").Items[pollId].SubItems[1].Text;
        }

        protected static T Field<T>(object owner, string name)
        {
            // Finds only private instance fields declared on the owner's own type; a wrong name
            // fails with a null reference.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        protected static void PumpUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                // DoEvents runs the work posted to the UI thread while the test waits here.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        protected static void Press(Control control, char key)
        {
            // OnKeyPress is protected, so it is invoked by reflection, which raises KeyPress and
            // runs overrides such as FieldNumeric's without a real key.
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new KeyPressEventArgs(key) });
        }

        private int clicking;   // how many Clicks are under way, one inside another's dialog

        /// <summary>
        /// Clicks a form's menu item; each dialog or message box that opens meanwhile goes to the next handler
        /// (of the innermost Click, where a handler clicks too).
        /// </summary>
        protected void Click(Form form, string menuItem, params Action<Form>[] dialogs)
        {
            // Handlers are used in the order forms open, and forms already open count as seen, so
            // only new ones are handled.
            Queue<Action<Form>> pending = new Queue<Action<Form>>(dialogs);
            HashSet<Form> seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            ExceptionDispatchInfo failure = null;
            // depth numbers this Click, and only the innermost Click's timer acts.
            int depth = ++clicking;
            // A WinForms timer ticks on the UI thread and keeps ticking inside a modal dialog's
            // message loop while PerformClick is blocked.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                if (depth != clicking)
                {
                    return;
                }
                foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Visible skips forms listed but not yet shown, and seen.Add means each form
                    // is handled once.
                    if (open.Visible && seen.Add(open))
                    {
                        // A form with no handler left is cancelled, and its text still lands in
                        // Shown.
                        Action<Form> handler = pending.Count > 0 ? pending.Dequeue() : Answer(DialogResult.Cancel);
                        // BeginInvoke runs the handler after the Tick, so a handler that clicks in
                        // turn waits in its own dialog outside this timer callback.
                        open.BeginInvoke((Action)(() =>
                        {
                            try
                            {
                                handler(open);
                            }
                            catch (Exception e)
                            {
                                // Only the first failure is kept, and the form is closed so that
                                // the blocked ShowDialog returns and the failure is rethrown after
                                // PerformClick.
                                failure = failure ?? ExceptionDispatchInfo.Capture(e);
                                open.Close();
                            }
                        }));
                    }
                }
            };
            timer.Start();
            try
            {
                Field<MenuItem>(form, menuItem).PerformClick();
            }
            finally
            {
                // Runs even when the click throws, so the depth and the timer never outlive this
                // Click.
                clicking--;
                timer.Stop();
                timer.Dispose();
            }
            if (failure != null)
            {
                // Throw keeps the handler's own stack trace.
                failure.Throw();
            }
            // Each handler given must have been used; otherwise an expected dialog never opened.
            Assert.Empty(pending);
        }

        /// <summary>
        /// Answers a message box, keeping its text in Shown.
        /// </summary>
        protected Action<Form> Answer(DialogResult result)
        {
            return box =>
            {
                // A form without this field is recorded as "unexpected" plus its name, so text
                // assertions fail visibly.
                FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                Shown.Add(text == null ? "unexpected " + box.Name : (string)text.GetValue(box));
                // Setting DialogResult on a modal form closes it, and ShowDialog returns that
                // result.
                box.DialogResult = result;
            };
        }

        protected Action<Form> Ok
        {
            get { return Answer(DialogResult.OK); }
        }

        protected Action<Form> Yes
        {
            get { return Answer(DialogResult.Yes); }
        }
    }
}
