/*
 * Shows a list of test messages in a ListView, each with its sender, recipient, send and receive
 * times and delivery time. The list is loaded from Message.GetMessages, and only failed messages
 * are shown when the ErrorOnly query value is 1. The layout handler fills in the column headers,
 * and the row handler draws each row's cells on a red or white background according to its
 * delivery time. Errors are written straight into the response instead of being thrown.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MailPerformanceMonitorBL;

namespace MailPerformanceMonitorWeb
{
    public partial class Results : System.Web.UI.Page
    {
        /// <summary>
        /// Set to -1 when the query string has no ErrorOnly value; only 1 turns on the error-only
        /// filter.
        /// </summary>
        protected int ErrorOnly = -1;
        protected void Page_Load(object sender, EventArgs e)
        {
            // A non-numeric ErrorOnly value makes Int32.Parse throw here, before the try block, so
            // this handler does not catch it.
            ErrorOnly = Request.QueryString["ErrorOnly"] == null ? -1 : Int32.Parse(Request.QueryString["ErrorOnly"]);
            try
            {
                // Any value other than 1, such as 0 or -1, passes false and loads every message.
                var messages = MailPerformanceMonitorBL.Message.GetMessages(ErrorOnly == 1);
                lvMessages.DataSource = messages;
                lvMessages.DataBind();
            }
            catch (Exception ex)
            {
                // If loading or binding fails, the message and stack trace appear in the page
                // output and the list stays unbound.
                Response.Write(ex.Message);
                Response.Write(ex.StackTrace);
            }
        }

        protected void LvMessagesDataBound(object sender, ListViewItemEventArgs e)
        {
            try
            {
                // Runs once for each bound row, and DataItem is one of the Message objects from
                // GetMessages.
                var message = (Message)e.Item.DataItem;
                // A zero delivery time also takes the red branch, like one over the threshold;
                // with MaxThreshold 60, a delivery of 75 is red and 30 is white.
                if (message.DeliveryTimeSeconds > Config.MaxThreshold || message.DeliveryTimeSeconds == 0)
                {
                    ((Literal)e.Item.FindControl("litFrom")).Text = String.Format("<div style=\"background : red; padding: 2px;\">{0}</div>", message.FromMailbox.EmailAddress);
                    ((Literal)e.Item.FindControl("litTo")).Text = String.Format("<div style=\"background : red; padding: 2px;\">{0}</div>", message.ToMailbox.EmailAddress);
                    ((Literal)e.Item.FindControl("litSent")).Text = String.Format("<div style=\"background : red; padding: 2px;\">{0}</div>", message.SentTimestamp == null ? "&nbsp;" : message.SentTimestamp.ToString());
                    ((Literal)e.Item.FindControl("litReceived")).Text = String.Format("<div style=\"background : red; padding: 2px;\">{0}</div>", message.ReceivedTimestamp == null ? "&nbsp;" : message.ReceivedTimestamp.ToString());
                    ((Literal)e.Item.FindControl("litDiff")).Text = String.Format("<div style=\"background : red; padding: 2px;\">{0}</div>", Math.Round(message.DeliveryTimeSeconds, 0));
                }
                else
                {
                    ((Literal)e.Item.FindControl("litFrom")).Text = String.Format("<div style=\"background : white; padding: 2px;\">{0}</div>", message.FromMailbox.EmailAddress);
                    ((Literal)e.Item.FindControl("litTo")).Text = String.Format("<div style=\"background : white; padding: 2px;\">{0}</div>", message.ToMailbox.EmailAddress);
                    ((Literal)e.Item.FindControl("litSent")).Text = String.Format("<div style=\"background : white; padding: 2px;\">{0}</div>", message.SentTimestamp == null ? "&nbsp;" : message.SentTimestamp.ToString());
                    ((Literal)e.Item.FindControl("litReceived")).Text = String.Format("<div style=\"background : white; padding: 2px;\">{0}</div>", message.ReceivedTimestamp == null ? "&nbsp;" : message.ReceivedTimestamp.ToString());
                    ((Literal)e.Item.FindControl("litDiff")).Text = String.Format("<div style=\"background : white; padding: 2px;\">{0}</div>", Math.Round(message.DeliveryTimeSeconds, 0));
                }
            }
            catch (Exception ex)
            {
                // Only the exception text is written, and later rows still bind.
                Response.Write(ex.Message);
            }
        }

        /// <summary>
        /// The header literals sit in the layout template, so they can only be found through
        /// lvMessages once the layout has been created.
        /// </summary>
        protected void LvMessagesLayoutCreated(object sender, EventArgs e)
        {
            ((Literal)lvMessages.FindControl("litFromH")).Text = "From";
            ((Literal)lvMessages.FindControl("litToH")).Text = "To";
            ((Literal)lvMessages.FindControl("litSentH")).Text = "Send time";
            ((Literal)lvMessages.FindControl("litReceivedH")).Text = "Receive time";
            ((Literal)lvMessages.FindControl("litDiffH")).Text = "Time taken (sec)";
        }
    }
}
