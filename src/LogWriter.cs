using FT.AppUtils.Logger;

namespace eBuzz.Common
{
    /// <summary>
    /// Writes the error and information logs of eBuzz through the file logger.
    /// </summary>
    public class LogWriter
    {
        public static void WriteErrorLog(string strFileName, string strClassName, string strMethodName, string strMessage)
        {
            FileLogger.WriteLog("Error", strFileName + " | " + strClassName + " | " + strMethodName + " | " + strMessage);
        }

        public static void WriteInfoLog(string strCategory, string strMessage)
        {
            FileLogger.WriteLog("Info", strCategory + " | " + strMessage);
        }
    }
}
