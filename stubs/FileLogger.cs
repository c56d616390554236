// Stand-in for the file logger of FT.AppUtils.Logger: appends each line to a daily file in the
// Logs folder beside the program.
using System;
using System.IO;

namespace FT.AppUtils.Logger
{
    public class FileLogger
    {
        private static readonly object oLock = new object();

        /// <summary>
        /// Appends one time-stamped line to Logs/&lt;strLogName&gt;_yyyyMMdd.log. Never throws.
        /// </summary>
        public static void WriteLog(string strLogName, string strMessage)
        {
            try
            {
                string strFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                lock (oLock)
                {
                    Directory.CreateDirectory(strFolder);
                    File.AppendAllText(Path.Combine(strFolder, strLogName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + strMessage + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
