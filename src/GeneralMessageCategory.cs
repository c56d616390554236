using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Messaging;
using eBuzz.BaseClassesNStructs;
using eBuzz.Common;

namespace eBuzz.MessageCategories
{
    /// <summary>
    /// Message category of plain messages: the body of the inbound message is the content, and it
    /// goes to the users subscribed to the category on their channels.
    /// </summary>
    public class GeneralMessageCategory : BaseMessageCategory
    {
        /// <summary>
        /// An empty body is not a valid message.
        /// </summary>
        public override eBuzzMessage ProcessMessage(Message oMessage)
        {
            eBuzzMessage oeBuzzMessage = new eBuzzMessage();
            try
            {
                oeBuzzMessage.MessageCatCode = MessageCatCode;
                oeBuzzMessage.RecDataTime = DateTime.Now;
                oeBuzzMessage.MessageContent = Convert.ToString(oMessage.Body);

                ConcurrentDictionary<UserInfoKey, UserInfo> subscribedUsers;
                SubscriptionLists.TryGetValue(MessageCatCode, out subscribedUsers);
                oeBuzzMessage.SubscribedUsers = subscribedUsers == null ? new List<UserInfo>() : subscribedUsers.Values.ToList();

                isValidMessage = !string.IsNullOrEmpty(oeBuzzMessage.MessageContent);
            }
            catch (Exception ex)
            {
                isValidMessage = false;
                LogWriter.WriteErrorLog("GeneralMessageCategory.cs", "GeneralMessageCategory", "ProcessMessage", ex.ToString());
            }
            return oeBuzzMessage;
        }
    }
}
