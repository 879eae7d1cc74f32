/*
 * Runs the business layer against the live mail server and database: receiving from a POP3
 * mailbox, listing stored messages between a test's own mailboxes, and reading settings from a
 * configuration file. The mail test shares the mpmuser1 account, so it empties that mailbox before
 * and after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using MailPerformanceMonitorBL;
using Xunit;

namespace MailPerformanceMonitorTests
{
    public class BusinessLayerTests
    {
        [Fact]
        public void ReceivingReturnsTestMessageIdsAndDeletesOnlyThoseMails()
        {
            var mailbox = Mailbox.CreateMailbox(0, 25, 60, 60, "localhost", 110, "localhost", "mpmuser1@localhost", false, false, true);
            mailbox.POPUsername = mailbox.POPPassword = "mpmuser1";
            // Empties mpmuser1's POP3 box first, so that only the three mails sent below are
            // there.
            TestMailboxes.Subjects(mailbox, true);
            using (var smtp = new SmtpClient("localhost", 25))
                foreach (var subject in new[] { "MessageID: 12", "MessageID: 7x", "Plain subject" })
                    smtp.Send("mpmuser2@localhost", mailbox.EmailAddress, subject, "body");
            // Polls up to 100 times at 100 ms, about 10 s, until all three mails arrive; on
            // timeout it falls through to the assertions.
            for (int i = 0; i < 100 && TestMailboxes.Subjects(mailbox).Count < 3; i++)
                Thread.Sleep(100);

            // Only "MessageID: 12" yields an ID, since "7x" is not a number. The mails with the
            // other two subjects are expected to stay on the server.
            Assert.Equal(new List<long> { 12 }, mailbox.GetReceivedMessageIDsAndDelete());
            Assert.Equal(new[] { "MessageID: 7x", "Plain subject" }, TestMailboxes.Subjects(mailbox, true).OrderBy(s => s));

            // Nothing listens for POP3 on port 1, so connecting fails; the method is expected to
            // give an empty list rather than throw.
            mailbox.POPPort = 1;
            Assert.Empty(mailbox.GetReceivedMessageIDsAndDelete());
        }

        [Fact]
        public void GetMessagesListsNewestSentFirstAndErrorOnlyDropsInTimeDeliveries()
        {
            using (var data = new TestMailboxes())
            {
                var now = DateTime.Now;
                var inTime = data.AddMessage(now.AddMinutes(-3), now.AddMinutes(-3).AddSeconds(45));
                var lost = data.AddMessage(now.AddMinutes(-2), null);
                var late = data.AddMessage(now.AddMinutes(-1), now.AddMinutes(-1).AddSeconds(Config.MaxThreshold));
                // Confirms that ids rise in insert order, so the expected newest-first order can
                // be written by id.
                Assert.True(inTime.Id > 0 && lost.Id > inTime.Id && late.Id > lost.Id);

                var all = data.Stored(false);
                Assert.Equal(new[] { late.Id, lost.Id, inTime.Id }, all.Select(m => m.Id));
                // The lost message, with no receive time, counts as 0 seconds.
                Assert.Equal(new double[] { Config.MaxThreshold, 0, 45 }, all.Select(m => m.DeliveryTimeSeconds));
                Assert.All(all, m => Assert.Equal(data.To.EmailAddress, m.ToMailbox.EmailAddress));
                // A delivery taking exactly MaxThreshold seconds counts as an error, while the 45
                // s one is dropped.
                Assert.Equal(new[] { late.Id, lost.Id }, data.Stored(true).Select(m => m.Id));
            }
        }

        [Fact]
        public void ConfigFallsBackToDefaultsForMissingOrUnparsableValues()
        {
            var cases = new Dictionary<string, string>
            {
                { "", "3600 False 60" },
                { "<add key='MaxThreshold' value='x' /><add key='DeleteOldMessages' value='yes' /><add key='DeletedMessagesOlderThan' value='1.5' />", "3600 False 60" },
                { "<add key='MaxThreshold' value='7' /><add key='DeleteOldMessages' value='True' /><add key='DeletedMessagesOlderThan' value='9' />", "7 True 9" },
            };
            foreach (var settings in cases)
            {
                var file = Path.GetTempFileName();
                File.WriteAllText(file, "<configuration><appSettings>" + settings.Key + "</appSettings></configuration>");
                // Each case reads Config in a fresh AppDomain whose configuration file is the
                // temporary file; static fields are per domain, so nothing loaded in this domain
                // carries over.
                var domain = AppDomain.CreateDomain("config", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file });
                domain.DoCallBack(ReadConfig);
                // The result comes back as a string through the domain's data slot, which
                // ReadConfig fills inside the other domain.
                Assert.Equal(settings.Value, domain.GetData("config"));
                // The domain is unloaded before its configuration file is deleted.
                AppDomain.Unload(domain);
                File.Delete(file);
            }
        }

        private static void ReadConfig()
        {
            AppDomain.CurrentDomain.SetData("config", Config.MaxThreshold + " " + Config.DeleteOldMessages + " " + Config.DeletedMessagesOlderThan);
        }
    }
}
