/*
 * Turns one incoming eBuzzMessage into the list of eBuzzOutBoundMessage items to deliver: one per
 * user and channel, plus shared items for a channel 17 topic and for channel 4 manager endpoints.
 * Split walks each subscribed user's channels and checks each one with ValidateSubscribedChannel.
 * It builds the item through CreateOutBoundMessage and, for channel 4, gates it with
 * ValidateOnlineChannel. When ONLINE_CHANNEL_BATCH is on, channel 4 users of GENERAL messages are
 * collected per manager IP in a local dictionary and flushed at the end as batched items.
 * GenericConfigManager flags and BaseMessageCategory.ManagerLists are read during the call, so
 * their current values decide which paths run.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using eBuzz.BaseClassesNStructs;


namespace eBuzz.Common
{
    public class MessageSplitter
    {
        
        /// <summary>
        /// Returns the built list. The list is empty when MessageCatCode is null. When an exception
        /// escapes the main body, the error is logged and the items built before it are still
        /// returned.
        /// </summary>
        public static List<eBuzz.BaseClassesNStructs.eBuzzOutBoundMessage> Split(eBuzz.BaseClassesNStructs.eBuzzMessage oMessage)
        {
            
            List<eBuzzOutBoundMessage> outBoundMessageList = new List<eBuzzOutBoundMessage>();
            // Stays null unless ONLINE_CHANNEL_BATCH is on, and every later use sits behind the
            // same flag. Keys are manager IPs; values are the users waiting to be sent to that
            // manager in batches.
            ConcurrentDictionary<string, List<UserDealerInfo>> MessageBatch = null;
            try
            {
                if(GenericConfigManager.ONLINE_CHANNEL_BATCH)
                {
                    MessageBatch = new ConcurrentDictionary<string, List<UserDealerInfo>>();
                    // Pre-creating an empty list for every known manager IP lets the collection
                    // step fetch a list by key. It also lets the flush step visit every manager.
                    // TryAdd keeps the first list if two managers share an IP.
                    foreach (eBuzz.BaseClassesNStructs.Manager oManager in BaseMessageCategory.ManagerLists.Values)
                    {
                        MessageBatch.TryAdd(oManager.ManagerIP, new List<UserDealerInfo>());
                    }
                    
                }
                
                // A message with no category code produces an empty list, since none of the
                // branches below run.
                if(oMessage.MessageCatCode != null)
                {
                     // With subscribers, items are built per user. Without them, only
                     // PreferredChannelIds can produce anything, in the else branch further down.
                     if (oMessage.SubscribedUsers != null)
                     {
                         foreach (eBuzz.BaseClassesNStructs.UserInfo oUserinfo in oMessage.SubscribedUsers)
                         {
         
                                int[] subscribedChannelList = null;
                                // PreferredChannelIds, when given, replaces every user's own
                                // channel list, so all users are tried on the same channels.
                                if(oMessage.PreferredChannelIds != null)
                                {
                                    subscribedChannelList = oMessage.PreferredChannelIds;
                                }
                                else
                                {
                                    subscribedChannelList = oUserinfo.ChannelIds.ToArray();
                                }
                                 foreach (int channelId in subscribedChannelList)
                                 {
                                     // Channels unknown to ChannelManager are skipped with no log
                                     // entry.
                                     if (ValidateSubscribedChannel(channelId))
                                     {
                                        // With ODIN category-wise delivery on and a category list
                                        // present, per-user channel 4 items are skipped. Channel 4
                                        // is covered instead by the one-per-manager items built
                                        // after the user loop, which also means nothing is batched
                                        // for these users.
                                        if (channelId == 4 && GenericConfigManager.EBUZZ_ONLINE_ODINCATWISE.Equals("ON") && oMessage.ODINCatList != null)
                                        {
                                            continue;
                                        }
                                         eBuzz.BaseClassesNStructs.eBuzzOutBoundMessage oOutBoundMessage;
                                         // If building fails, the error is logged and the user
                                         // gets nothing on this channel.
                                         try
                                         {
                                             // For TRADEEOD messages, a non-empty
                                             // ApplicableChannelIds acts as a whitelist and an
                                             // empty array places no limit. Example:
                                             // ApplicableChannelIds {1, 4} lets channels 1 and 4
                                             // through and skips channel 2.
                                             if ("TRADEEOD" == oMessage.MessageCatCode && oMessage.ApplicableChannelIds.Length > 0 && !oMessage.ApplicableChannelIds.Contains(channelId))
                                             {
                                                 continue;
                                             }
                                             
                                             // The delivery address is the user's entry in
                                             // DeliveryAddresses at the index ChannelManager gives
                                             // for this channel; for channel 4 this address is the
                                             // manager IP. Only the first preferred template id
                                             // and gateway id are used, with -1 when the array is
                                             // null. UserList is null because this is a
                                             // single-user item.
                                             oOutBoundMessage = MessageSplitter.CreateOutBoundMessage(oMessage.RecDataTime,
                                                                                                   oUserinfo.UserId,
                                                                                                   oUserinfo.GroupId,
                                                                                                   oUserinfo.UserDetail.DealerCode,
                                                                                                   oMessage.Subject,
                                                                                                   channelId,
                                                                                                   oUserinfo.UserDetail.DeliveryAddresses[ChannelManager.GetDeliveryAddressIndexForChannel(channelId)],
                                                                                                   oMessage.MessageCatCode,
                                                                                                   oMessage.MessageContent,
                                                                                                   oMessage.PreferredChannelTemplateIds == null ? -1 : oMessage.PreferredChannelTemplateIds[0],
                                                                                                   oMessage.PreferredGatewayIds == null ? -1 : oMessage.PreferredGatewayIds[0],
                                                                                                   null,
                                                                                                   oMessage.ThirdPartySender,
                                                                                                   oMessage.SenderName,
                                                                                                   oMessage.AdditionParams,
                                                                                                   oMessage.HideMsg,
                                                                                                   oMessage.AlternateMsg,
                                                                                                   oMessage.PreferredSMSVendor,
                                                                                                   oMessage.OnlineMsgCode,
                                                                                                   oUserinfo.UserDetail.FName,
                                                                                                   oUserinfo.UserDetail.LName);
                                            // Per-user channel 4 items in ODIN category-wise mode
                                            // with no category list get header indicator 'U'. The
                                            // batch flush below applies the same rule.
                                            if (oOutBoundMessage.ChannelId == 4 && GenericConfigManager.EBUZZ_ONLINE_ODINCATWISE.Equals("ON") && oMessage.ODINCatList == null)
                                             {
                                                oOutBoundMessage.ODINHeaderIndicator = 'U';
                                             }

                                        }
                                         catch (Exception nEx)
                                         {
                                             // The info line records the channel, user and group
                                             // so the dropped item can be traced.
                                             LogWriter.WriteErrorLog("MessageSplitter.cs", "MessageSplitter", "Split", nEx.ToString());
                                             LogWriter.WriteInfoLog("Info", "MessageSplitterDetails: " + "channelId- " + channelId + " UserId-" + oUserinfo.UserId + " Group-" + oUserinfo.GroupId);
                                             continue;
                                         }
                                     // Only channel 4 items go through the online checks; items
                                     // for every other validated channel are added as built.
                                     if(channelId == 4)
                                     {
                                            // A rejected user has its reason written to the
                                            // message log inside ValidateOnlineChannel when DB
                                            // logging is on; here the item is simply dropped.
                                            if(ValidateOnlineChannel(oUserinfo.UserDetail.OnlineStatus,oOutBoundMessage))
                                            {

                                                // Batching applies only to GENERAL messages. Instead
                                                // of adding an item, the user's id, group and dealer
                                                // code are appended to the list for its manager IP
                                                // and sent later inside a batched item.
                                                if (GenericConfigManager.ONLINE_CHANNEL_BATCH && oMessage.MessageCatCode == "GENERAL" && channelId==4)
                                                {
                                                                UserDealerInfo oUserDealerInfo = new UserDealerInfo();
                                                                oUserDealerInfo.UserId = oUserinfo.UserId;
                                                                oUserDealerInfo.GroupId = oUserinfo.GroupId;
                                                                oUserDealerInfo.DealerCode = oUserinfo.UserDetail.DealerCode;
                                                                List<UserDealerInfo> userList;
                                                                // The key is the same channel 4 delivery address
                                                                // that ValidateOnlineChannel just checked against
                                                                // the keys of BaseMessageCategory.ManagerLists.
                                                                MessageBatch.TryGetValue(oUserinfo.UserDetail.DeliveryAddresses[ChannelManager.GetDeliveryAddressIndexForChannel(channelId)], out userList);
                                                                userList.Add(oUserDealerInfo);
                                            
                                                }
                                                else
                                                {
                                                    outBoundMessageList.Add(oOutBoundMessage);
                                                }
                                            }
                                         
                                     }
                                     else
                                     {
                                        outBoundMessageList.Add(oOutBoundMessage);
                                     }
                                        
                                     }
                                 }
         
                         }
                         // After all users, one topic item for channel 17 is added when the
                         // preferred channels include 17 and a Topic is set. It carries no user
                         // data and uses the Topic as its delivery address. It comes on top of any
                         // per-user channel 17 items from the loop.
                         if (oMessage.PreferredChannelIds != null && oMessage.PreferredChannelIds.Contains(17) && !(String.IsNullOrEmpty(oMessage.Topic)))
                         {
                             eBuzzOutBoundMessage oOutBoundMessage = MessageSplitter.CreateOutBoundMessage(oMessage.RecDataTime,
                                                                                   "",
                                                                                   "",
                                                                                   "",
                                                                                   oMessage.Subject,
                                                                                   17,
                                                                                   oMessage.Topic,
                                                                                   oMessage.MessageCatCode,
                                                                                   oMessage.MessageContent,
                                                                                   oMessage.PreferredChannelTemplateIds == null ? -1 : oMessage.PreferredChannelTemplateIds[0],
                                                                                   oMessage.PreferredGatewayIds == null ? -1 : oMessage.PreferredGatewayIds[0],
                                                                                   null,
                                                                                   oMessage.ThirdPartySender,
                                                                                   oMessage.SenderName,
                                                                                   oMessage.AdditionParams,
                                                                                   oMessage.HideMsg,
                                                                                   oMessage.AlternateMsg,
                                                                                   oMessage.PreferredSMSVendor,
                                                                                   oMessage.OnlineMsgCode,
                                                                                   "",
                                                                                   "");
                             outBoundMessageList.Add(oOutBoundMessage);
                         }

                        // ODIN category-wise mode with a category list sends one channel 4 item to
                        // each manager in ManagerLists, addressed to its ManagerIP. These replace
                        // the per-user items skipped earlier.
                        if (GenericConfigManager.EBUZZ_ONLINE_ODINCATWISE.Equals("ON") && oMessage.ODINCatList != null)
                        {
                            foreach (Manager oManager in eBuzz.BaseClassesNStructs.BaseMessageCategory.ManagerLists.Values)
                            {
                                eBuzzOutBoundMessage oOutBoundMessage = MessageSplitter.CreateOutBoundMessage(oMessage.RecDataTime,
                                                                                                      null,
                                                                                                       null,
                                                                                                       oMessage.ODINCatList,
                                                                                                      oMessage.Subject,
                                                                                                      4,
                                                                                                      oManager.ManagerIP,
                                                                                                      oMessage.MessageCatCode,
                                                                                                      oMessage.MessageContent,
                                                                                                      oMessage.PreferredChannelTemplateIds == null ? -1 : oMessage.PreferredChannelTemplateIds[0],
                                                                                                      oMessage.PreferredGatewayIds == null ? -1 : oMessage.PreferredGatewayIds[0],
                                                                                                      null,
                                                                                                      oMessage.ThirdPartySender,
                                                                                                      oMessage.SenderName,
                                                                                                      oMessage.AdditionParams,
                                                                                                      oMessage.HideMsg,
                                                                                                      oMessage.AlternateMsg,
                                                                                                      oMessage.PreferredSMSVendor,
                                                                                                      oMessage.OnlineMsgCode, "", "");
                                // The category list travels in the DealerCode slot and the header
                                // indicator is copied from the incoming message. The null user and
                                // group ids passed above are replaced by empty strings.
                                oOutBoundMessage.ODINHeaderIndicator = oMessage.ODINHeaderIndicator;
                                oOutBoundMessage.UserId = "";
                                oOutBoundMessage.GroupId = "";
                                outBoundMessageList.Add(oOutBoundMessage);
                            }
                        }
                        else if (GenericConfigManager.ONLINE_CHANNEL_BATCH)
                        {
                            

                            // Reached only when the ODIN branch above was not taken. Each
                            // manager's collected users are flushed into batched channel 4 items,
                            // one item per chunk.
                            foreach (string managerIP in MessageBatch.Keys)
                            {
                                List<UserDealerInfo> userList;
                                MessageBatch.TryGetValue(managerIP, out userList);
                                // Managers with no collected users get no item.
                                if (userList.Count > 0)
                                {
                                    do
                                    {
                                        List<UserDealerInfo> newuserList = null;
                                        // Users are taken from the front in chunks of
                                        // ONLINE_CHANNEL_BATCH_SIZE, with the last chunk holding
                                        // the rest. Each chunk is removed, so the loop ends once
                                        // the list is empty. Example: 250 users with a size of 100
                                        // give chunks of 100, 100 and 50, so three items for that
                                        // manager.
                                        if (userList.Count > GenericConfigManager.ONLINE_CHANNEL_BATCH_SIZE)
                                        {
                                            newuserList = userList.GetRange(0, GenericConfigManager.ONLINE_CHANNEL_BATCH_SIZE);
                                            userList.RemoveRange(0, GenericConfigManager.ONLINE_CHANNEL_BATCH_SIZE);
                                        }
                                        else
                                        {
                                            newuserList = userList.GetRange(0, userList.Count);
                                            userList.RemoveRange(0, userList.Count);
                                        }
                                        // A batched item has no single user or dealer: its
                                        // delivery address is the manager IP and its UserList
                                        // holds the chunk.
                                        eBuzzOutBoundMessage oOutBoundMessage = MessageSplitter.CreateOutBoundMessage(oMessage.RecDataTime,
                                                                                                               null,
                                                                                                                null,
                                                                                                                null,
                                                                                                               oMessage.Subject,
                                                                                                               4,
                                                                                                               managerIP,
                                                                                                               oMessage.MessageCatCode,
                                                                                                               oMessage.MessageContent,
                                                                                                               oMessage.PreferredChannelTemplateIds == null ? -1 : oMessage.PreferredChannelTemplateIds[0],
                                                                                                               oMessage.PreferredGatewayIds == null ? -1 : oMessage.PreferredGatewayIds[0],
                                                                                                               newuserList,
                                                                                                               oMessage.ThirdPartySender,
                                                                                                               oMessage.SenderName,
                                                                                                               oMessage.AdditionParams,
                                                                                                               oMessage.HideMsg,
                                                                                                               oMessage.AlternateMsg,
                                                                                                               oMessage.PreferredSMSVendor,
                                                                                                               oMessage.OnlineMsgCode, "", "");
                                        if (oOutBoundMessage.ChannelId == 4 && GenericConfigManager.EBUZZ_ONLINE_ODINCATWISE.Equals("ON") && oMessage.ODINCatList == null)
                                        {
                                            oOutBoundMessage.ODINHeaderIndicator = 'U';
                                        }
                                        outBoundMessageList.Add(oOutBoundMessage);
                                    } while (userList.Count > 0);
                                }
                            }

                            
                        }
                         
                     }
                     else if (oMessage.PreferredChannelIds != null)
                     {
                         // Without subscribers, one item is built per preferred channel, with
                         // empty user fields and address. These items skip
                         // ValidateSubscribedChannel and the online checks.
                         foreach (int channelId in oMessage.PreferredChannelIds)
                         {
                             eBuzzOutBoundMessage oOutBoundMessage = MessageSplitter.CreateOutBoundMessage(oMessage.RecDataTime,
                                                                                                   string.Empty,
                                                                                                   string.Empty,
                                                                                                   string.Empty,
                                                                                                   oMessage.Subject,
                                                                                                   channelId,
                                                                                                   string.Empty,
                                                                                                   oMessage.MessageCatCode,
                                                                                                   oMessage.MessageContent,
                                                                                                   oMessage.PreferredChannelTemplateIds == null ? -1 : oMessage.PreferredChannelTemplateIds[0],
                                                                                                   oMessage.PreferredGatewayIds == null ? -1 : oMessage.PreferredGatewayIds[0],
                                                                                                   null,
                                                                                                   oMessage.ThirdPartySender,
                                                                                                   oMessage.SenderName,
                                                                                                   oMessage.AdditionParams,
                                                                                                   oMessage.HideMsg,
                                                                                                   oMessage.AlternateMsg,
                                                                                                   oMessage.PreferredSMSVendor,
                                                                                                   oMessage.OnlineMsgCode, "", "");
                             outBoundMessageList.Add(oOutBoundMessage);
                         }
                     }
                }
                
              
            }
            catch (Exception ex)
            {
                // Anything thrown in the body ends splitting here, but items already in the list
                // are kept and returned.
                LogWriter.WriteErrorLog("MessageSplitter.cs", "MessageSplitter", "Split", ex.ToString());
            }

            // Logs how many items are returned, including zero.
            LogWriter.WriteInfoLog("Info", "MessageSplitter: "+outBoundMessageList.Count);
            return outBoundMessageList;
        }

        /// <summary>
        /// Copies the arguments onto a new eBuzzOutBoundMessage; every item Split produces is built
        /// here. If a setter throws, the error is logged and the partly filled object is still
        /// returned, so the result is never null.
        /// </summary>
        private static eBuzz.BaseClassesNStructs.eBuzzOutBoundMessage CreateOutBoundMessage(DateTime RecDataTime, string UserId, string GroupId, string DealerCode, string Subject, int channelId,
            string DeliveryAddress, string MessageCatCode, string MessageContent, int PreferredChannelTemplateId,
            int PreferredGatewayId, List<UserDealerInfo> UserList,
            bool ThirdPartySender, string SenderName, ArrayList AdditionParams, bool HideMsg, string AlternateMsg,string PreferredSMSVendor
            , int OnlinemsgCode, string FName="", string LName="")
        {
            eBuzz.BaseClassesNStructs.eBuzzOutBoundMessage oOutBoundMessage = new eBuzz.BaseClassesNStructs.eBuzzOutBoundMessage();

            try
            {
                oOutBoundMessage.RecDateTime = RecDataTime;
                oOutBoundMessage.GroupId = GroupId;
                oOutBoundMessage.UserId = UserId;
                oOutBoundMessage.DealerCode = DealerCode;
                oOutBoundMessage.Subject = Subject;
                oOutBoundMessage.ChannelId = channelId;
                oOutBoundMessage.DeliveryAddress = DeliveryAddress;
                oOutBoundMessage.MessageCatCode = MessageCatCode;
                oOutBoundMessage.MessageContent = MessageContent;
                oOutBoundMessage.PreferredChannelTemplateId = PreferredChannelTemplateId;
                oOutBoundMessage.PreferredGatewayId = PreferredGatewayId;
                oOutBoundMessage.UserList = UserList;
                oOutBoundMessage.ThirdPartySender = ThirdPartySender;
                oOutBoundMessage.SenderName = SenderName;
                oOutBoundMessage.AdditionParams = AdditionParams;
                oOutBoundMessage.HideMsg = HideMsg;
                oOutBoundMessage.AlternateMsg = AlternateMsg;
                // The SMS vendor is kept only for channel 1; every other channel gets an empty
                // string, whatever the message carried.
                oOutBoundMessage.PreferredSMSVendor = (channelId == 1) ? PreferredSMSVendor : string.Empty;
                oOutBoundMessage.OnlineMsgCode = OnlinemsgCode;
                oOutBoundMessage.FName = FName;
                oOutBoundMessage.LName = LName;
                

               
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("MessageSplitter.cs", "MessageSplitter", "CreateOutBoundMessage", ex.ToString());


            }

            return oOutBoundMessage;
        }

        /// <summary>
        /// Decides whether a per-user channel 4 item may be sent, and OnlineStatus 0 is the only
        /// passing value. Statuses 1, 2 and 3 reject with a reason written to the message log when
        /// DB logging is on; any other value rejects with no log entry. A passing user must also
        /// have a non-empty delivery address that is a key of ManagerLists, and a non-empty dealer
        /// code.
        /// </summary>
        private static bool ValidateOnlineChannel(int OnlineStatus, eBuzzOutBoundMessage OutBoundMessage)
        {
            
            bool retval = false;

            switch (OnlineStatus)
            {
                case 0:
                    retval = true;
                    break;
     

                case 1:
                #region [ Logics ]
                if (GenericConfigManager.DB_MESSAGE_LOGGING_ENABLED)
                    {
                        // Rejections are logged with status 2 and the current time as text.
                        // Statuses 2 and 3 write the same reason.
                        MessageLogger.InsertMessageLog(OutBoundMessage, 2, "Failed to send message since user is not ODIN user", DateTime.Now.ToString(), true);
                    }
                    retval = false;
                    break;
                #endregion


                case 2:
                    #region [ Logics ]
                    if (GenericConfigManager.DB_MESSAGE_LOGGING_ENABLED)
                    {
                        MessageLogger.InsertMessageLog(OutBoundMessage, 2, "Failed to send message since Online message is not applicable to this user.", DateTime.Now.ToString(), true);
                    }
                    retval = false;
                    break;
                #endregion

                case 3:
                #region [ Logics ]
                if (GenericConfigManager.DB_MESSAGE_LOGGING_ENABLED)
                    {
                        MessageLogger.InsertMessageLog(OutBoundMessage, 2, "Failed to send message since Online message is not applicable to this user.", DateTime.Now.ToString(), true);
                    }
                    retval = false;
                    break;
                #endregion
            }
            // The address checks run only for status 0 and stop at the first failure, so at most
            // one reason is logged per call. Example: an empty address logs the blank Manager IP
            // reason, and the dealer code is never checked.
            if (retval)
            {
                if (OutBoundMessage.DeliveryAddress == null || OutBoundMessage.DeliveryAddress.Length == 0)
                {
                    if (GenericConfigManager.DB_MESSAGE_LOGGING_ENABLED)
                    {
                        MessageLogger.InsertMessageLog(OutBoundMessage, 2, "Failed to send message since Online message is mapped Manager IP is blank.", DateTime.Now.ToString(), true);
                    }
                    retval = false;
                }
                else if (!eBuzz.BaseClassesNStructs.BaseMessageCategory.ManagerLists.ContainsKey(OutBoundMessage.DeliveryAddress))
                {
                    // The keys of ManagerLists decide which manager IPs count as active here.
                    if (GenericConfigManager.DB_MESSAGE_LOGGING_ENABLED)
                    {
                        MessageLogger.InsertMessageLog(OutBoundMessage, 2, "Failed to send message since Online message is Manager is inactive or incorrect Manager IP.", DateTime.Now.ToString(), true);
                    }
                    retval = false;
                }
                else if (OutBoundMessage.DealerCode == null || OutBoundMessage.DealerCode.Length == 0)
                {
                    if (GenericConfigManager.DB_MESSAGE_LOGGING_ENABLED)
                    {
                        MessageLogger.InsertMessageLog(OutBoundMessage, 2, "Failed to send message Dealer code does not exists/ Mapped manager is inactive or does not exists.", DateTime.Now.ToString(), true);
                    }
                    retval = false;
                }
            }
            return retval;
        }

        /// <summary>
        /// A channel is valid exactly when it is a key of ChannelManager.ChannelAddressIndexMap. An
        /// exception while checking is logged and counts as invalid.
        /// </summary>
        private static bool ValidateSubscribedChannel(int channelId)
        {
            bool retval = false;

            try
            {
                if (ChannelManager.ChannelAddressIndexMap.ContainsKey(channelId))
                {
                    retval = true;
                }
                else
                {
                    retval = false;
                }
               
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("MessageSplitter.cs", "MessageSplitter", "ValidateSubscribedChannel", ex.ToString());
                retval = false;


            }

            return retval;
        }
        
    }

}
