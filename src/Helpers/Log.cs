using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace WinDebloat.Helpers
{
    /// <summary>
    /// Debug and error log. While Enabled, each call appends one line to App.LogFile in
    /// App.AppDataPath; otherwise nothing is written.
    /// </summary>
    public static class Log
    {
        private const string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";

        // Calls from the pipe listener's thread take turns with the UI thread, so lines never mix.
        private static readonly object WriteLock = new object();

        public static bool Enabled { get; set; }

        public static void d(string sTag, string sText, Exception ex = null)
        {
            Write("D", sTag, sText, ex);
        }

        public static void e(string sTag, string sText, Exception ex = null)
        {
            Write("E", sTag, sText, ex);
        }

        private static void Write(string sLevel, string sTag, string sText, Exception ex)
        {
            if (!Enabled)
            {
                return;
            }

            string sLine = DateTime.Now.ToString(DATETIME_FORMAT) + " " + sLevel + " " + sTag + ": " + sText;
            if (ex != null)
            {
                sLine += " " + ex;
            }

            // A failed write is dropped; logging never throws into the caller.
            try
            {
                lock (WriteLock)
                {
                    AppendLine(sLine);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The only method that names App: under Mono, which has no WPF, a method naming App fails
        /// to compile, so it is reached only once logging is on. OnStartup turns logging on before
        /// Initialize creates the folder, so it is created here when missing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AppendLine(string sLine)
        {
            Directory.CreateDirectory(App.AppDataPath);
            File.AppendAllText(Path.Combine(App.AppDataPath, App.LogFile), sLine + Environment.NewLine);
        }
    }
}
