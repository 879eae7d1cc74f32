/*
 * Reads three settings from the application's appSettings section on every property access, so a
 * changed value is seen on the next read. Each getter returns a fixed default when its key is
 * absent, and also when parsing throws, in which case it logs a warning first.
 */
using System;
using System.Configuration;
using log4net;


namespace MailPerformanceMonitorBL
{
    public class Config
    {
        private static readonly ILog _log = LogManager.GetLogger("EmailMonitor");

        public static int MaxThreshold
        {
            get
            {
                try
                { 
                    // A missing key yields 3600 with no warning; a value such as "abc" makes
                    // int.Parse throw, and the catch logs and returns 3600.
                    return (ConfigurationManager.AppSettings["MaxThreshold"] == null) ? 3600 : int.Parse(ConfigurationManager.AppSettings["MaxThreshold"]);
                }
                catch (Exception exc)
                {
                    _log.Warn("Error in configuration, could not parse MaxThreshold, using 3600 as default", exc);
                    return 3600;
                }
            }
        }

        public static bool DeleteOldMessages
        {
            get
            {
                try
                {
                    // The && short-circuits, so a missing key gives false without parsing; "True"
                    // or "false" parse in any letter case, while "yes" throws and falls to false.
                    return (ConfigurationManager.AppSettings["DeleteOldMessages"] != null) && bool.Parse(ConfigurationManager.AppSettings["DeleteOldMessages"]);
                }
                catch (Exception exc)
                {
                    _log.Warn("Error in configuration, could not parse DeleteOldMessages, using false as default", exc);
                    return false;
                }
            }
        }
        public static int DeletedMessagesOlderThan
        {
            get
            {
                try
                {
                    // EmailMonitor.MessageDeleter reads this as a number of days.
                    return (ConfigurationManager.AppSettings["DeletedMessagesOlderThan"] == null) ? 60 : int.Parse(ConfigurationManager.AppSettings["DeletedMessagesOlderThan"]);
                }
                catch (Exception exc)
                {
                    _log.Warn("Error in configuration, could not parse CleanOldMessages, using 60 as default", exc);
                    return 60;
                }
            }
        }
    }
}
