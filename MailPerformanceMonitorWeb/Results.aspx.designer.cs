namespace MailPerformanceMonitorWeb
{
    public partial class Results
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.ListView lvMessages;
    }
}
