/*
 * Writes the extension's log. Each level method formats one line with a timestamp, the level and
 * the current source, sends it to Trace, and appends it to a file in the temp folder. Initialize
 * replaces the default source and writes a start line with the host version; lines logged before
 * Initialize carry the default source.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using EnvDTE80;

namespace Selbedex.AdvInstExtUtils
{
    /// <summary>
    /// The extension's log: timestamped lines appended to AdvInstVSIntegration.log in the temp folder
    /// and written to the trace listeners. Logging never throws.
    /// </summary>
    public static class AdvInstLogger
    {
        #region Private fields

        /// <summary>
        /// Serializes the file appends so that lines from several threads do not collide on the
        /// shared file. The Trace call is outside the lock.
        /// </summary>
        private static readonly object mSyncObject = new object();

        private static string mSource = "AdvInstVSIntegration";

        private static readonly string mLogFilePath = Path.Combine(Path.GetTempPath(), "AdvInstVSIntegration.log");

        #endregion

        /// <summary>
        /// aSource prefixes every line; the first line tells the host version when a DTE is given.
        /// </summary>
        public static void Initialize(DTE2 aDte, string aSource)
        {
            // The source is set before the start line is written, so that line already carries the
            // new source.
            mSource = aSource;

            // Stays "unknown" when no DTE is given or when reading its Version throws.
            string lHost = "unknown";
            try
            {
                if (aDte != null)
                {
                    lHost = aDte.Version;
                }
            }
            catch (Exception)
            {
            }

            Info(string.Format(CultureInfo.InvariantCulture, "Log started, host version {0}", lHost));
        }

        public static void Info(string aMessage)
        {
            Write("INFO", aMessage);
        }

        public static void Warning(string aMessage)
        {
            Write("WARNING", aMessage);
        }

        public static void Error(string aMessage)
        {
            Write("ERROR", aMessage);
        }

        public static void Error(string aMessage, string aStackTrace)
        {
            // The stack trace goes on the lines after the message, within the same entry.
            Write("ERROR", aMessage + Environment.NewLine + aStackTrace);
        }

        private static void Write(string aLevel, string aMessage)
        {
            // Uses local time with milliseconds, then the level, the source in brackets, and the
            // message, all formatted with the invariant culture.
            string lLine = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}",
                DateTime.Now, aLevel, mSource, aMessage);
            // Failures of a trace listener or of the file append are dropped, so a log call never
            // interrupts its caller.
            try
            {
                Trace.WriteLine(lLine);
                lock (mSyncObject)
                {
                    File.AppendAllText(mLogFilePath, lLine + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
