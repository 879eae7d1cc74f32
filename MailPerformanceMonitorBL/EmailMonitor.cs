/*
 * Runs a mail round-trip monitor on background threads. A sender saves a Message row for each due
 * send schema and sends it, and a receiver polls each mailbox over POP3 and stamps the matching
 * rows with a receive time. An optional deleter purges rows older than a configured number of
 * days. All threads share one ObjectContext, the mailbox list loaded in the constructor and one
 * stop flag. Construct the monitor, then call Start and later Stop; each loop runs a pass and then
 * sleeps 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net.Config;
using log4net;

namespace MailPerformanceMonitorBL
{
    public class EmailMonitor
    {
        private static readonly ILog _log = LogManager.GetLogger("EmailMonitor");
        /// <summary>
        /// Assigned only in the constructor, so mailboxes added to the database later are not
        /// polled by this instance; null if the constructor's load failed.
        /// </summary>
        protected List<Mailbox> _mailBoxes;
        protected mailperformancemonitorEntities _context;
        /// <summary>
        /// Checked at the top of every loop pass. Stop sets it, and so does any loop whose outer
        /// catch fires, which ends all three loops at their next check.
        /// </summary>
        protected bool _abortThreads;
        protected Thread _emailSendThread;
        protected Thread _emailReceiveThread;
        protected Thread _messageDeleteThread;

        public EmailMonitor()
        {
            XmlConfigurator.Configure();
            try
            {
                _log.Info("Creating database context");
                _context = new mailperformancemonitorEntities();
                _log.Info("Retrieving mailboxes");
                // ToList runs the query at once; the mailboxes stay attached to _context, so their
                // FromSendSchemas and related mailboxes load lazily on first use.
                _mailBoxes = _context.Mailboxes.ToList();
            }
            catch (Exception exc)
            {
                // The exception is swallowed, which can leave _context or _mailBoxes null; a loop
                // that then walks a null _mailBoxes throws inside its try, logs, and sets
                // _abortThreads.
                _log.Error("On EmailMonitor constructor", exc);
            }
        }

        public void Start()
        {
            try
            {
                _log.Info("Starting service");
                _abortThreads = false;
                _emailSendThread = new Thread(EmailSender);
                _emailSendThread.IsBackground = true;
                _emailSendThread.Start();
                _emailReceiveThread = new Thread(EmailReceiver);
                _emailReceiveThread.IsBackground = true;
                _emailReceiveThread.Start();

                if (Config.DeleteOldMessages)
                {
                    _messageDeleteThread = new Thread(MessageDeleter);
                    _messageDeleteThread.IsBackground = true;
                    _messageDeleteThread.Start();
                }
            }
            catch (Exception exc)
            {
                _log.Error("On Start", exc);
                _abortThreads = true;
            }
        }

        public void Stop()
        {
            _log.Info("Stopping service");
            _abortThreads = true;
            if (_emailSendThread != null)
            {
                // Setting the flag alone could leave a thread in its 30-second sleep, so this
                // aborts every live thread and re-checks each 500 ms until none is alive. Nothing
                // happens if Start never created the sender thread.
                while (_emailSendThread.IsAlive | _emailReceiveThread.IsAlive | (_messageDeleteThread != null && _messageDeleteThread.IsAlive))
                {
                    _emailSendThread.Abort();
                    _emailReceiveThread.Abort();
                    if (_messageDeleteThread != null)
                        _messageDeleteThread.Abort();
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Runs on its own thread and shares _context with the receiver and deleter threads; all
        /// three call SaveChanges on the same ObjectContext, each under a lock on it.
        /// </summary>
        protected void EmailSender()
        {
            while (!_abortThreads)
            {
                try
                {
                    _log.Info("Start sending...");
                    // Without braces the lock covers the whole foreach, so ProcessMessages and the
                    // deleter wait for the full sending pass, including every Send call.
                    lock (_context)
                    foreach (var srcMbox in _mailBoxes)
                    {
                        foreach (var sendSchema in srcMbox.FromSendSchemas)
                        {
                            // Timing comes from the destination mailbox. With SendInterval 300 and
                            // ToMailbox.LastSent 301 seconds ago the mail goes out; LastSent is
                            // then reset, so a second schema to the same mailbox in this pass is
                            // skipped. The schema and both of its mailboxes must be Active.
                            if (((DateTime.Now - sendSchema.ToMailbox.LastSent).TotalSeconds > sendSchema.ToMailbox.SendInterval) && sendSchema.Active
                                    && sendSchema.FromMailbox.Active && sendSchema.ToMailbox.Active)
                            { 
                                try
                                {
                                    var message = new Message
                                    {
                                        FromMailbox = srcMbox,
                                        ToMailbox = sendSchema.ToMailbox
                                    };
                                    // The message is saved before sending so the database assigns
                                    // its Id, which Send puts into the "MessageID: n" subject the
                                    // receiver parses.
                                    _context.Messages.AddObject(message);
                                    _context.SaveChanges();
                                    message.Send();
                                    // Set only after Send returns. A failed send leaves LastSent
                                    // as it was, so the pair is tried again on the next pass, and
                                    // the row saved above gets no SentTimestamp from this attempt.
                                    sendSchema.ToMailbox.LastSent = DateTime.Now;
                                    message.SentTimestamp = DateTime.Now;
                                    _context.SaveChanges();
                                }
                                catch (Exception exc)
                                {
                                    _log.Warn("On creating, saving or sending message", exc);
                                }
                            }
                        }
                    }
                    _log.Info("Done sending...");
                }
                catch (Exception exc)
                {
                    _log.Error("ForEach loop Send mailboxes", exc);
                    _abortThreads = true;
                }
                // The sleep also runs after _abortThreads is set, so a thread can take up to 30
                // seconds to leave its loop unless Stop aborts it.
                Thread.Sleep(30000);
            }
        }

        protected void EmailReceiver()
        {
            while (!_abortThreads)
            {
                try
                {
                    _log.Info("Start receiving...");
                    foreach (var mbox in _mailBoxes)
                    {
                        if (mbox.Active)
                        {
                            // LastReceived starts at DateTime.MinValue, so every active mailbox is
                            // checked on the first pass; after that, with ReceiveInterval 120, a
                            // mailbox is checked once more than 120 seconds have passed.
                            if ((DateTime.Now - mbox.LastReceived).TotalSeconds > mbox.ReceiveInterval)
                            {
                                var msgIds = mbox.GetReceivedMessageIDsAndDelete();
                                // Set even when the POP3 check failed and returned an empty list,
                                // so a failing mailbox waits a full ReceiveInterval before it is
                                // tried again.
                                mbox.LastReceived = DateTime.Now;
                                ProcessMessages(msgIds);
                            }
                        }
                    }
                    _log.Info("Done receiving...");
                }
                catch (Exception exc)
                {
                    _log.Error("ForEach loop Receive mailboxes", exc);
                    _abortThreads = true;
                }
                Thread.Sleep(30000);
            }
        }

        protected void MessageDeleter()
        {
            while (!_abortThreads)
            {
                // With the default 60 the cutoff is 60 days ago.
                DateTime DeleteOlderThan = DateTime.Now.AddDays(-Config.DeletedMessagesOlderThan);
                try
                {
                    lock (_context)
                    {
                        // The query is deferred and runs when the foreach enumerates it; each
                        // match is marked deleted, and the single SaveChanges below removes them
                        // all together.
                        var messages = _context.Messages.Where(m => m.SentTimestamp <= DeleteOlderThan);
                        foreach (var message in messages)
                        {
                            _context.Messages.DeleteObject(message);
                        }
                        _context.SaveChanges();
                    }
                }
                catch (Exception exc)
                {
                    _log.Error("While deleting messages (MessageDeleter())",exc);
                    // A failed purge stops the sender and receiver loops as well.
                    _abortThreads = true;
                }
                Thread.Sleep(30000);
            }
        }

        protected void ProcessMessages(List<long> messageIDs)
        {
            if (_context != null)
            {
                lock (_context)
                foreach (var resultId in messageIDs)
                {
                    // One query per ID; an ID with no row, for example one whose row the deleter
                    // already removed, is only logged.
                    var message = _context.Messages.Where(m => m.Id == resultId).FirstOrDefault();
                    if (message != null)
                    {
                        _log.Info(string.Format("Processing MessageID: {0}", resultId));
                        // Only the first receipt is recorded; if the same ID arrives again the
                        // stored timestamp is kept and nothing is saved.
                        if (!message.ReceivedTimestamp.HasValue)
                        {
                            message.ReceivedTimestamp = DateTime.Now;
                            _context.SaveChanges();
                        }
                    }
                    else
                        _log.Warn(string.Format("MessageID {0} not found in DB!", resultId));
                }
            }
            else
                _log.Warn("_context is null");
        }
    }
}
