/*
 * Appends timestamped lines to daily text files under the application's base directory, with one
 * folder per kind: general, error and integration logs. Each method builds the path, creates the
 * folder if needed, opens the file in append mode and writes, swallowing every exception so a
 * logging failure never reaches the caller. LogWrite and LogError(string) write to the same
 * general log file with identical formatting.
 */
using System;
using System.IO;

namespace IxnoTec.Helpers
{
    public class LogHelper
    {
        public static void LogWrite(string strLog)
        {
            try
            {
                // The file name carries the day as dd-MM-yyyy, so each calendar day gets its own
                // file and later calls on that day append to it.
                string filename = @"General Logs\" + "Log-" + DateTime.Today.ToString("dd-MM-yyyy") + ".txt";
                // Plain concatenation relies on AppContext.BaseDirectory ending with a directory
                // separator, which it normally does.
                string finalPath = AppContext.BaseDirectory + filename;
                FileInfo file = new FileInfo(finalPath);
                DirectoryInfo dir = new DirectoryInfo(file.DirectoryName);
                if (!dir.Exists)
                {
                    // Create also builds any missing parent directories, so a missing log folder
                    // is made on first use.
                    dir.Create();
                }
                // FileMode.Append creates the file when it is absent and positions writes at its
                // end, so earlier entries are kept.
                using (FileStream fs = new FileStream(finalPath, FileMode.Append))
                {
                    using (StreamWriter w = new StreamWriter(fs))
                    {
                        // DateTime.Now.ToString uses the current culture's date and time format,
                        // so timestamps vary with machine settings.
                        w.WriteLine(DateTime.Now.ToString() + ": " + strLog);
                    }
                }
            }
            catch (Exception)
            {
            }
            return;
        }

        public static void LogError(string strLog)
        {
            try
            {
                string filename = @"General Logs\" + "Log-" + DateTime.Today.ToString("dd-MM-yyyy") + ".txt";
                string finalPath = AppContext.BaseDirectory + filename;
                FileInfo file = new FileInfo(finalPath);
                DirectoryInfo dir = new DirectoryInfo(file.DirectoryName);
                if (!dir.Exists)
                {
                    dir.Create();
                }
                using (FileStream fs = new FileStream(finalPath, FileMode.Append))
                {
                    using (StreamWriter w = new StreamWriter(fs))
                    {
                        w.WriteLine(DateTime.Now.ToString() + ": " + strLog);
                    }
                }
            }
            catch (Exception)
            {
            }
            return;
        }

        public static void LogError(Exception ex)
        {
            try
            {
                // Exceptions go to a separate Error Logs folder; the overload taking a string
                // writes to General Logs.
                string filename = @"Error Logs\" + "Log-" + DateTime.Today.ToString("dd-MM-yyyy") + ".txt";
                string finalPath = AppContext.BaseDirectory + filename;
                FileInfo file = new FileInfo(finalPath);
                DirectoryInfo dir = new DirectoryInfo(file.DirectoryName);
                if (!dir.Exists)
                {
                    dir.Create();
                }
                using (FileStream fs = new FileStream(finalPath, FileMode.Append))
                {
                    using (StreamWriter w = new StreamWriter(fs))
                    {
                        w.WriteLine(DateTime.Now.ToString() + ": " + ex.ToString());
                        // Each exception takes two lines: the full ToString text, then StackTrace
                        // alone, which comes out empty if the exception was never thrown.
                        w.WriteLine(DateTime.Now.ToString() + ": " + ex.StackTrace);
                    }
                }
            }
            catch (Exception)
            {
            }
            return;
        }

        public static void LogIntegration(string jsonBody, bool outgoing)
        {
            try
            {
                string filename = @"Integration Logs\" + "Log-" + DateTime.Today.ToString("dd-MM-yyyy") + ".txt";
                string finalPath = AppContext.BaseDirectory + filename;
                FileInfo file = new FileInfo(finalPath);
                DirectoryInfo dir = new DirectoryInfo(file.DirectoryName);
                if (!dir.Exists)
                {
                    dir.Create();
                }
                using (FileStream fs = new FileStream(finalPath, FileMode.Append))
                {
                    using (StreamWriter w = new StreamWriter(fs))
                    {
                        // outgoing selects the label: true marks a request being sent, false a
                        // response received.
                        if (outgoing)
                        {
                            w.WriteLine(DateTime.Now.ToString() + " Outgoing Request: " + jsonBody);
                        }
                        else
                        {
                            w.WriteLine(DateTime.Now.ToString() + " Incoming Response: " + jsonBody);
                        }                        
                    }
                }
            }
            catch (Exception)
            {
            }
            return;
        }
    }
}
