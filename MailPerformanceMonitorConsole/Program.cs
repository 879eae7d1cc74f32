using System;

namespace MailPerformanceMonitorConsole
{
    class Program
    {
        static void Main(string[] args)
        {
            // Command-line arguments are ignored; the monitor is built and started with no
            // settings passed in.
            MailPerformanceMonitorBL.EmailMonitor emailMonitor = new MailPerformanceMonitorBL.EmailMonitor();
            emailMonitor.Start();
            // Blocks until a key is pressed, so Main returns and the process exits only
            // afterwards.
            Console.ReadKey();
        }
    }
}
