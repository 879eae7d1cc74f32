/*
 * Fetches the results page over HTTP and checks its column headers, the order of the test's rows
 * and each row's colour. With a threshold of 3600, the 45 s delivery is white, while the
 * undelivered one, showing 0, and the 4000 s one are red.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace MailPerformanceMonitorTests
{
    /// <summary>
    /// Fetches the results site that start-site.sh serves; Web.config sets MaxThreshold to 3600.
    /// </summary>
    public class ResultsPageTests
    {
        [Fact]
        public void ResultsPageListsMessagesNewestSentFirstAndColoursTheFailedOnesRed()
        {
            using (var data = new TestMailboxes())
            {
                var now = DateTime.Now;
                data.AddMessage(now.AddMinutes(-3), now.AddMinutes(-3).AddSeconds(45));
                data.AddMessage(now.AddMinutes(-2), null);
                data.AddMessage(now.AddMinutes(-1), now.AddMinutes(-1).AddSeconds(4000));

                Assert.Equal(new[] { "red 4000", "red 0", "white 45" }, Rows("", data));
                Assert.Equal(new[] { "red 4000", "red 0" }, Rows("?ErrorOnly=1", data));
            }
        }

        /// <summary>
        /// The colour and time taken of each listed row between the test's mailboxes.
        /// </summary>
        private static List<string> Rows(string query, TestMailboxes data)
        {
            var page = new WebClient().DownloadString("http://127.0.0.1:8080/Results.aspx" + query);
            Assert.Matches("<th>From</th>\\s*<th>To</th>\\s*<th>Send time</th>\\s*<th>Receive time</th>\\s*<th>Time taken \\(sec\\)</th>", page);
            // Keeps the rows that show both test addresses and reads each cell's background colour
            // and text. A row whose cells share one colour gives that colour and the fifth cell,
            // the time taken; a row with different colours gives "mixed".
            return page.Split(new[] { "<tr>" }, StringSplitOptions.None)
                .Where(row => row.Contains(">" + data.From.EmailAddress + "<") && row.Contains(">" + data.To.EmailAddress + "<"))
                .Select(row => Regex.Matches(row, "background : (\\w+); padding: 2px;\">([^<]*)<").Cast<Match>().ToList())
                .Select(cells => cells.All(c => c.Groups[1].Value == cells[0].Groups[1].Value) ? cells[0].Groups[1].Value + " " + cells[4].Groups[2].Value : "mixed")
                .ToList();
        }
    }
}
