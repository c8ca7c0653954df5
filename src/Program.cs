/*
 * Runs the main form's message loop and, if an exception escapes it, appends the time, message and
 * stack trace to a trace file before exiting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace SmsVoter
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            // Only exceptions that propagate out of Application.Run reach the catch; after
            // logging, Main returns and the application ends.
            try
            {
                // Init the form
                Application.Run(new FrmMain());
            }
            catch (Exception ex)
            {
                // The true argument appends, so earlier traces are kept; the leading backslash
                // makes the path rooted rather than relative to the working directory.
                using (StreamWriter writer = new StreamWriter("\\trace.txt", true))
                {
                    writer.WriteLine("-------------------");
                    writer.Write("The date is: ");
                    writer.WriteLine(DateTime.Now);
                    writer.WriteLine(ex.Message);
                    writer.WriteLine(ex.StackTrace);
                }
            }
        }
    }
}
