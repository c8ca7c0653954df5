// Stand-in for the phone's Pocket Outlook message interception
// (Microsoft.WindowsMobile.PocketOutlook.MessageInterception), which these machines lack.
// The radio is a folder: each message file that is or lands in sms/inbox under the working folder
// is a text message received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Microsoft.WindowsMobile.PocketOutlook.MessageInterception
{
    public enum InterceptionAction
    {
        Notify,
        NotifyAndDelete
    }

    public enum MessageProperty
    {
        Body
    }

    public enum MessagePropertyComparisonType
    {
        StartsWith
    }

    public class MessageCondition
    {
        public MessageProperty Property { get; set; }

        public MessagePropertyComparisonType ComparisonType { get; set; }

        public string ComparisonValue { get; set; }
    }

    public class MessageInterceptorEventArgs : EventArgs
    {
        internal MessageInterceptorEventArgs(SmsMessage message)
        {
            Message = message;
        }

        public SmsMessage Message { get; private set; }
    }

    public delegate void MessageInterceptorEventHandler(object sender, MessageInterceptorEventArgs e);

    public class MessageInterceptor : IDisposable
    {
        private const int PollInterval = 250;   // milliseconds between two looks at sms/inbox
        private readonly InterceptionAction action;
        private readonly HashSet<string> leftAlone = new HashSet<string>();
        private MessageInterceptorEventHandler messageReceived;
        private Thread watcher;
        private volatile bool disposed;

        /// <param name="useFormThread">not kept: the stand-in raises MessageReceived on a thread of its own</param>
        public MessageInterceptor(InterceptionAction action, bool useFormThread)
        {
            this.action = action;
        }

        public MessageCondition MessageCondition { get; set; }

        /// <summary>
        /// Raised for each message taken from sms/inbox, while it has a handler.
        /// </summary>
        public event MessageInterceptorEventHandler MessageReceived
        {
            add
            {
                lock (this)
                {
                    messageReceived += value;
                    if (watcher == null)
                    {
                        watcher = new Thread(Watch);
                        watcher.IsBackground = true;
                        watcher.Start();
                    }
                }
            }
            remove
            {
                lock (this)
                {
                    messageReceived -= value;
                }
            }
        }

        public void Dispose()
        {
            disposed = true;
        }

        private void Watch()
        {
            while (!disposed)
            {
                Thread.Sleep(PollInterval);
                if (messageReceived == null || !Directory.Exists(SmsMessage.InboxFolder))
                {
                    continue;
                }
                string[] files = Directory.GetFiles(SmsMessage.InboxFolder);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    if (disposed)
                    {
                        return;
                    }
                    if (!leftAlone.Contains(file))
                    {
                        Take(file);
                    }
                }
            }
        }

        /// <summary>
        /// Raises MessageReceived for a message that meets the condition; the others stay where they are,
        /// the phone's ordinary messages.
        /// </summary>
        private void Take(string file)
        {
            SmsMessage message;
            try
            {
                message = SmsMessage.Read(file);
            }
            catch (IOException)
            {
                return;   // gone or still being written: the next look takes it
            }
            MessageCondition condition = MessageCondition;
            if (condition != null &&
                !message.Body.StartsWith(condition.ComparisonValue, StringComparison.OrdinalIgnoreCase))
            {
                leftAlone.Add(file);
                return;
            }
            MessageInterceptorEventHandler handler = messageReceived;
            if (handler != null)
            {
                handler(this, new MessageInterceptorEventArgs(message));
            }
            if (action == InterceptionAction.NotifyAndDelete)
            {
                File.Delete(file);
            }
            else
            {
                leftAlone.Add(file);
            }
        }
    }
}
