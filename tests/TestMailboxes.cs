using System;
using System.Collections.Generic;
using System.Linq;
using MailPerformanceMonitorBL;
using Xunit;

// The tests share one database and the mail users of setup.sh, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MailPerformanceMonitorTests
{
    /// <summary>
    /// Two inactive mailboxes of a test's own, with the messages it adds between them; all are
    /// removed from the database when the test ends.
    /// </summary>
    public sealed class TestMailboxes : IDisposable
    {
        private readonly mailperformancemonitorEntities _context = new mailperformancemonitorEntities();
        public readonly Mailbox From;
        public readonly Mailbox To;

        public TestMailboxes()
        {
            var id = DateTime.Now.Ticks / 10000 % 100000000 * 2 + 1000;
            From = Mailbox.CreateMailbox(id, 25, 60, 60, "localhost", 110, "localhost", "from" + id + "@localhost", false, false, false);
            To = Mailbox.CreateMailbox(id + 1, 25, 60, 60, "localhost", 110, "localhost", "to" + id + "@localhost", false, false, false);
            _context.AddToMailboxes(From);
            _context.AddToMailboxes(To);
        }

        public Message AddMessage(DateTime? sent, DateTime? received)
        {
            var message = new Message { FromMailbox = From, ToMailbox = To, SentTimestamp = sent, ReceivedTimestamp = received };
            _context.AddToMessages(message);
            _context.SaveChanges();
            return message;
        }

        /// <summary>
        /// The stored messages between the two mailboxes, as the program lists them.
        /// </summary>
        public List<Message> Stored(bool errorOnly)
        {
            return Message.GetMessages(errorOnly).Where(m => m.FromMailbox.Id == From.Id).ToList();
        }

        public void Dispose()
        {
            _context.Dispose();
            using (var context = new mailperformancemonitorEntities())
            {
                foreach (var id in new[] { From.Id, To.Id })
                {
                    var mailbox = context.Mailboxes.Where(m => m.Id == id).FirstOrDefault();
                    if (mailbox == null)
                        continue;
                    foreach (var message in mailbox.FromMessages.ToList())
                        context.DeleteObject(message);
                    context.DeleteObject(mailbox);
                }
                context.SaveChanges();
            }
        }

        /// <summary>
        /// The subjects of the mails on a mailbox's POP3 server; with delete, the mails are removed.
        /// </summary>
        public static List<string> Subjects(Mailbox mailbox, bool delete = false)
        {
            var client = new OpenPop.Pop3.Pop3Client();
            client.Connect(mailbox.POPHostname, mailbox.POPPort, mailbox.POPSSL);
            client.Authenticate(mailbox.POPUsername, mailbox.POPPassword);
            var subjects = new List<string>();
            for (int i = 1; i <= client.GetMessageCount(); i++)
            {
                subjects.Add(client.GetMessageHeaders(i).Subject);
                if (delete)
                    client.DeleteMessage(i);
            }
            client.Disconnect();
            return subjects;
        }
    }
}
