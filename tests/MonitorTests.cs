/*
 * Tests the monitor: a full run that sends and receives real mail, the purge of old messages with
 * thread shutdown, and stamping of received IDs. TestMonitor reaches the base class's protected
 * members for the last two tests.
 */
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
        /// <summary>
        /// Sends nothing in its first minute, so that it leaves no test mail in flight.
        /// </summary>
        private class TestMonitor : EmailMonitor
        {
            public TestMonitor()
            {
                foreach (var mailbox in _mailBoxes)
                    mailbox.LastSent = DateTime.Now;
            }

            public void Process(List<long> messageIDs)
            {
                ProcessMessages(messageIDs);
            }

            public bool AnyThreadAlive
            {
                // Stays true while any of the three worker threads is running; after Stop the
                // purge test expects it false.
                get { return _emailSendThread.IsAlive || _emailReceiveThread.IsAlive || _messageDeleteThread.IsAlive; }
            }
        }

        [Fact]
        public void MonitorSendsReceivesAndStampsMessagesBothWays()
        {
            // Taken before Start, so that only mails sent by this run are counted among the shared
            // database's rows.
            var start = DateTime.Now;
            var monitor = new EmailMonitor();
            monitor.Start();
            try
            {
                var received = new List<Message>();
                // Each pass sleeps 30 s; the sample mailboxes send every 300 s and are read every 60 s, so
                // the two mails of the first pass are received in it or about a minute later.
                for (int i = 0; i < 100 && received.Count < 2; i++)
                {
                    Thread.Sleep(1000);
                    received = Message.GetMessages(false).Where(m => m.SentTimestamp >= start && m.ReceivedTimestamp != null).ToList();
                }
                Assert.Equal(2, received.Count);
                foreach (var message in received)
                {
                    // The receive stamp must not come before the send stamp.
                    Assert.True(message.ReceivedTimestamp >= message.SentTimestamp);
                    // Once received, the mail is expected to be gone from the recipient's POP3
                    // box.
                    Assert.DoesNotContain("MessageID: " + message.Id, TestMailboxes.Subjects(message.ToMailbox));
                }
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
                // With DeletedMessagesOlderThan of 60, old is sent 61 days back and recent 59, one
                // day inside the limit; the unsent one has no send time.
                var old = data.AddMessage(DateTime.Now.AddDays(-Config.DeletedMessagesOlderThan - 1), null);
                var recent = data.AddMessage(DateTime.Now.AddDays(1 - Config.DeletedMessagesOlderThan), null);
                var unsent = data.AddMessage(null, null);
                var monitor = new TestMonitor();
                monitor.Start();
                // Polls for up to about 10 s until the old message is gone.
                for (int i = 0; i < 100 && data.Stored(false).Any(m => m.Id == old.Id); i++)
                    Thread.Sleep(100);
                monitor.Stop();

                // Only the old message is removed, and the unsent one, with no send time, is
                // listed after the sent one.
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

                // An ID that matches no stored message stamps nothing.
                monitor.Process(new List<long> { long.MaxValue });
                Assert.Null(data.Stored(false).Single().ReceivedTimestamp);

                monitor.Process(new List<long> { message.Id });
                var first = data.Stored(false).Single().ReceivedTimestamp;
                Assert.NotNull(first);
                // The 50 ms pause makes a second stamp differ from the first, so the check below
                // would see any restamp, including one caused by the duplicated ID.
                Thread.Sleep(50);
                monitor.Process(new List<long> { message.Id, message.Id });
                Assert.Equal(first, data.Stored(false).Single().ReceivedTimestamp);
            }
        }
    }
}
