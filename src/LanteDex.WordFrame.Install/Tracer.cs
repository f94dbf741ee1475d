/*
 * Sends System.Diagnostics trace output to a per-run log file in a Logs folder beside the
 * installer assembly. The static constructor creates the folder and an empty file with a timestamp
 * name, attaches a StreamWriter listener and turns on auto-flush. WriteLine prefixes each message
 * with a UTC timestamp. StopTracingAndReturnLog detaches the listeners and closes the writer, then
 * reads the whole file back.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace LanteDex.WordFrame.Install
{
    public class Tracer
    {
        public static string LogFileName { get; set; }
        public static TextWriter LogWriter { get; set; }

        static Tracer()
        {
            string logFolder = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Logs");

            if (!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }

            LogFileName = Path.Combine(logFolder, string.Format("{0}.log", GetUniqueIdentifier()));
            File.Create(LogFileName).Close();

            LogWriter = new StreamWriter(LogFileName, true);

            Trace.Listeners.Add(new TextWriterTraceListener(LogWriter));
            Trace.AutoFlush = true;
            Trace.UseGlobalLock = true;
        }

        /// <summary>
        /// Joins the UTC year with the zero-padded month, day, hour, minute and second and a
        /// three-digit millisecond. Month 3 becomes 03 and millisecond 7 becomes 007, so the names
        /// sort in time order.
        /// </summary>
        private static string GetUniqueIdentifier()
        {
            DateTime utcNow = DateTime.UtcNow;
            return utcNow.Year +
                utcNow.Month.ToString().PadLeft(2, '0') +
                utcNow.Day.ToString().PadLeft(2, '0') +
                utcNow.Hour.ToString().PadLeft(2, '0') +
                utcNow.Minute.ToString().PadLeft(2, '0') +
                utcNow.Second.ToString().PadLeft(2, '0') +
                utcNow.Millisecond.ToString().PadLeft(3, '0');
        }

        public static void WriteLine(string message)
        {
            Trace.WriteLine( string.Format("{0} :\t {1}", DateTime.UtcNow.ToString("G"), message) );
            Trace.Flush();
        }

        public static string StopTracingAndReturnLog()
        {
            // Clear removes every listener, not only the file listener. It runs before the writer
            // is closed so no trace call writes into a closed stream.
            Trace.Listeners.Clear();

            LogWriter.Close();

            using (StreamReader reader = File.OpenText(LogFileName))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
