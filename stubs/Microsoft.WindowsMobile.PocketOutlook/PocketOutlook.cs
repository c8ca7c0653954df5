// Stand-in for the phone's Pocket Outlook messaging (Microsoft.WindowsMobile.PocketOutlook), which
// these machines lack. The radio is a folder: a text message is a file in sms/inbox or sms/outbox
// under the working folder, its first line the other phone's number and the rest its body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public class SmsMessage
    {
        private readonly List<Recipient> to = new List<Recipient>();

        public List<Recipient> To
        {
            get { return to; }
        }

        public Recipient From { get; internal set; }

        public string Body { get; set; }

        public DateTime Received { get; internal set; }

        internal static readonly string InboxFolder = Path.Combine("sms", "inbox");
        internal static readonly string OutboxFolder = Path.Combine("sms", "outbox");

        /// <summary>
        /// Reads a message file: its first line the sender's number, the rest the body.
        /// </summary>
        internal static SmsMessage Read(string file)
        {
            string text = File.ReadAllText(file);
            int lineEnd = text.IndexOf('\n');
            SmsMessage message = new SmsMessage();
            message.From = new Recipient((lineEnd < 0 ? text : text.Substring(0, lineEnd)).Trim());
            message.Body = lineEnd < 0 ? string.Empty : text.Substring(lineEnd + 1).TrimEnd('\r', '\n');
            message.Received = File.GetLastWriteTime(file);
            return message;
        }
    }

    public class Recipient : IDisposable
    {
        public Recipient(string address)
        {
            Address = address;
        }

        public string Address { get; private set; }

        public void Dispose()
        {
        }
    }

    public class OutlookSession : IDisposable
    {
        private readonly SmsAccount smsAccount = new SmsAccount();

        public SmsAccount SmsAccount
        {
            get { return smsAccount; }
        }

        /// <summary>
        /// Releases nothing here, whereas the phone's OutlookSession frees its messaging session on
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SmsAccount
    {
        private static int sent;

        /// <summary>
        /// Sends the message: one file a recipient into sms/outbox, named in the order they are sent.
        /// </summary>
        public void Send(SmsMessage message)
        {
            Directory.CreateDirectory(SmsMessage.OutboxFolder);
            foreach (Recipient recipient in message.To)
            {
                string name = string.Format("{0:yyyyMMddHHmmssfff}-{1:D6}.txt", DateTime.Now, Interlocked.Increment(ref sent));
                File.WriteAllText(Path.Combine(SmsMessage.OutboxFolder, name), recipient.Address + "\n" + message.Body + "\n");
            }
        }
    }
}
