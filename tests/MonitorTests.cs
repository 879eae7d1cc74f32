using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MailPerformanceMonitorBL;
using Xunit;

namespace MailPerformanceMonitorTests
{
    public class MonitorTests
    {
        private class TestMonitor : EmailMonitor
        {
            public void Process(List<long> messageIDs)
            {
                ProcessMessages(messageIDs);
            }

            public bool AnyThreadAlive
            {
                get { return _emailSendThread.IsAlive || _emailReceiveThread.IsAlive || _messageDeleteThread.IsAlive; }
            }
        }

        [Fact]
        public void MonitorSendsReceivesAndStampsAMessage()
        {
            var start = DateTime.Now;
            var monitor = new EmailMonitor();
            monitor.Start();
            try
            {
                Message message = null;
                // Each pass sleeps 30 s: the mail sent in the first pass is received in the second.
                for (int i = 0; i < 100 && message == null; i++)
                {
                    Thread.Sleep(1000);
                    message = Message.GetMessages(false).FirstOrDefault(m => m.SentTimestamp >= start && m.ReceivedTimestamp != null);
                }
                Assert.NotNull(message);
                Assert.True(message.ReceivedTimestamp >= message.SentTimestamp);
                Assert.DoesNotContain("MessageID: " + message.Id, TestMailboxes.Subjects(message.ToMailbox));
            }
            finally
            {
                monitor.Stop();
            }
        }

        [Fact]
        public void PurgeDeletesOldSentMessagesAndStopEndsEveryThread()
        {
            using (var data = new TestMailboxes())
            {
                var old = data.AddMessage(DateTime.Now.AddDays(-Config.DeletedMessagesOlderThan - 1), null);
                var recent = data.AddMessage(DateTime.Now.AddDays(1 - Config.DeletedMessagesOlderThan), null);
                var unsent = data.AddMessage(null, null);
                var monitor = new TestMonitor();
                monitor.Start();
                for (int i = 0; i < 100 && data.Stored(false).Any(m => m.Id == old.Id); i++)
                    Thread.Sleep(100);
                monitor.Stop();

                Assert.Equal(new[] { recent.Id, unsent.Id }, data.Stored(false).Select(m => m.Id));
                Assert.False(monitor.AnyThreadAlive);
            }
        }

        [Fact]
        public void ProcessMessagesStampsAKnownIdOnceAndIgnoresUnknownIds()
        {
            using (var data = new TestMailboxes())
            {
                var message = data.AddMessage(DateTime.Now, null);
                var monitor = new TestMonitor();

                monitor.Process(new List<long> { long.MaxValue });
                Assert.Null(data.Stored(false).Single().ReceivedTimestamp);

                monitor.Process(new List<long> { message.Id });
                var first = data.Stored(false).Single().ReceivedTimestamp;
                Assert.NotNull(first);
                Thread.Sleep(50);
                monitor.Process(new List<long> { message.Id, message.Id });
                Assert.Equal(first, data.Stored(false).Single().ReceivedTimestamp);
            }
        }
    }
}
