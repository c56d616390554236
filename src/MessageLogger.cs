using System;
using eBuzz.BaseClassesNStructs;

namespace eBuzz.Common
{
    /// <summary>
    /// Keeps the delivery status of outbound messages in the message log of the WebAdmin database.
    /// </summary>
    public class MessageLogger
    {
        /// <summary>
        /// Inserts one row in the message log. Errors are only logged.
        /// </summary>
        public static void InsertMessageLog(eBuzzOutBoundMessage oMessage, int nStatus, string strRemarks, string strTime, bool bFinalStatus)
        {
            try
            {
                DataManager.dbWebAdmin.ExecuteNonQuery("stp_MUInsertMessageLog", oMessage.UserId, oMessage.GroupId, oMessage.ChannelId, oMessage.MessageCatCode, oMessage.DeliveryAddress, oMessage.MessageContent, nStatus, strRemarks, strTime, bFinalStatus);
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("MessageLogger.cs", "MessageLogger", "InsertMessageLog", ex.ToString());
            }
        }
    }
}
