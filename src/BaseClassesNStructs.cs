/*
 * Shared data model of eBuzz: static, process-wide lookup tables on BaseMessageCategory plus plain
 * carrier classes for categories, channels, gateways, managers, users and messages. A category
 * plug-in reads the tables by its MessageCatCode and turns one inbound MSMQ Message into an
 * eBuzzMessage addressed to many users. Per-user delivery then works with eBuzzOutBoundMessage,
 * which OutBoundChannel posts and MessageLogger records. The updateDetails methods copy reloaded
 * values into the instance already stored, so references held elsewhere see the new values without
 * the lists being rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Messaging;

namespace eBuzz.BaseClassesNStructs
{
    /// <summary>
    /// Common type of the eBuzz queues kept by eBuzzQueueManager.
    /// </summary>
    public interface IeBuzzQueue
    {
    }

    /// <summary>
    /// Base of every message category plug-in. The static lists are shared by all categories and
    /// are filled by DataManager; each instance turns one inbound message into an eBuzzMessage.
    /// </summary>
    public abstract class BaseMessageCategory
    {
        /// <summary>
        /// Keyed by message category code and read through GetMessageCategoryType and
        /// GetMessageCategoryFormatterText; a concurrent dictionary lets these reads run while
        /// another thread adds or replaces entries.
        /// </summary>
        public static ConcurrentDictionary<string, MessageCategoryInfo> MessageCatInfoList = new ConcurrentDictionary<string, MessageCategoryInfo>();
        /// <summary>
        /// The outer key is the category code and the inner key a user and group pair;
        /// GeneralMessageCategory copies the inner Values into a list, and uses an empty list when
        /// the code has no entry.
        /// </summary>
        public static ConcurrentDictionary<string, ConcurrentDictionary<UserInfoKey, UserInfo>> SubscriptionLists = new ConcurrentDictionary<string, ConcurrentDictionary<UserInfoKey, UserInfo>>();
        public static ConcurrentDictionary<int, UserDetails> UserDetailsLists = new ConcurrentDictionary<int, UserDetails>();
        /// <summary>
        /// Gives the dealer code of a user and group under one manager IP.
        /// </summary>
        public static ConcurrentDictionary<UserDealerInfoKey, string> UserDealerDetails = new ConcurrentDictionary<UserDealerInfoKey, string>();
        /// <summary>
        /// This list and the three below are plain Dictionary instances, which do not support a
        /// write running while other threads read, unlike the concurrent lists above.
        /// </summary>
        public static Dictionary<string, Manager> ManagerLists = new Dictionary<string, Manager>();
        public static Dictionary<string, Manager> MappedManagerLists = new Dictionary<string, Manager>();
        public static Dictionary<int, string> UserCategoryList = new Dictionary<int, string>();
        public static Dictionary<int, string> UserStatusList = new Dictionary<int, string>();
        /// <summary>
        /// Tuple keys compare by value, so a lookup with a new Tuple of the same two ints finds the
        /// entry.
        /// </summary>
        public static Dictionary<Tuple<int, int>, string> dRecoMsgCatFormats = new Dictionary<Tuple<int, int>, string>();
        public static ConcurrentDictionary<int, int> OdinCatMapping = new ConcurrentDictionary<int, int>();

        /// <summary>
        /// Used by GeneralMessageCategory as the key into SubscriptionLists and copied onto the
        /// eBuzzMessage it builds.
        /// </summary>
        public string MessageCatCode { get; set; }

        public string MessageFormatter { get; set; }

        /// <summary>
        /// A side result of ProcessMessage, held on the instance, so it reflects the last
        /// ProcessMessage call made on that instance; GeneralMessageCategory sets it false for an
        /// empty body or an exception.
        /// </summary>
        public bool isValidMessage { get; set; }

        /// <summary>
        /// GeneralMessageCategory returns a message even when it is not valid, so callers check
        /// isValidMessage rather than testing for null.
        /// </summary>
        public abstract eBuzzMessage ProcessMessage(Message oMessage);

        /// <summary>
        /// Returns the plug-in class of a loaded message category, or null for an unknown code.
        /// </summary>
        public static Type GetMessageCategoryType(string strMsgCatCode)
        {
            MessageCategoryInfo msgCatInfo;
            // TryGetValue turns an unknown code into null instead of a KeyNotFoundException; a
            // null code still throws ArgumentNullException, as ConcurrentDictionary rejects null
            // keys.
            return MessageCatInfoList.TryGetValue(strMsgCatCode, out msgCatInfo) ? msgCatInfo.MessageCategoryType : null;
        }

        /// <summary>
        /// Returns the formatter text of a loaded message category, or null for an unknown code.
        /// </summary>
        public static string GetMessageCategoryFormatterText(string strMsgCatCode)
        {
            MessageCategoryInfo msgCatInfo;
            return MessageCatInfoList.TryGetValue(strMsgCatCode, out msgCatInfo) ? msgCatInfo.FormatterText : null;
        }
    }

    /// <summary>
    /// One entry of MessageCatInfoList.
    /// </summary>
    public class MessageCategoryInfo
    {
        public int MessageCategoryId { get; set; }
        public string MessageCategoryCode { get; set; }
        public string AssemblyFileName { get; set; }
        public string AssemblyClassName { get; set; }
        public bool IsOdinDependent { get; set; }
        public bool IsSystemDefined { get; set; }
        public bool IsActive { get; set; }
        public Type MessageCategoryType { get; set; }
        public string FormatterText { get; set; }
        public string SMSVenderId { get; set; }
        public byte TradeMessageType { get; set; }

        /// <summary>
        /// Copies the values of a reloaded category into this stored instance and returns it.
        /// </summary>
        public MessageCategoryInfo updateDetails(MessageCategoryInfo newInfo)
        {
            // Each field is copied by hand, so a field added to the class must also be added here,
            // or a reload leaves its old value in place.
            MessageCategoryId = newInfo.MessageCategoryId;
            MessageCategoryCode = newInfo.MessageCategoryCode;
            AssemblyFileName = newInfo.AssemblyFileName;
            AssemblyClassName = newInfo.AssemblyClassName;
            IsOdinDependent = newInfo.IsOdinDependent;
            IsSystemDefined = newInfo.IsSystemDefined;
            IsActive = newInfo.IsActive;
            MessageCategoryType = newInfo.MessageCategoryType;
            FormatterText = newInfo.FormatterText;
            SMSVenderId = newInfo.SMSVenderId;
            TradeMessageType = newInfo.TradeMessageType;
            return this;
        }
    }

    public class ChannelInfo
    {
        public int ChannelId { get; set; }
        public string ChannelName { get; set; }
        public string ChannelDesc { get; set; }
        public bool IsActive { get; set; }
        public bool IsInBound { get; set; }
        public int NumberOfThreads { get; set; }
        public string AssemblyFileName { get; set; }
        public string AssemblyClassName { get; set; }
        public Type ChannelType { get; set; }
        /// <summary>
        /// Both channel classes take the first active entry with Find, which gives null when no
        /// mapped gateway is active.
        /// </summary>
        public List<GatewayInfo> MappedGateways { get; set; }
    }

    public class GatewayInfo
    {
        public int GatewayId { get; set; }
        public string GatewayName { get; set; }
        public string GatewayDesc { get; set; }
        /// <summary>
        /// Text read by name through CommonMethods.GetGatewayParamValue: MSMQInboundChannel asks it
        /// for "QueuePath" and OutBoundChannel for "URL".
        /// </summary>
        public string GatewayParameters { get; set; }
        public bool IsActive { get; set; }
        public string AssemblyFileName { get; set; }
        public string AssemblyClassName { get; set; }
        public Type GatewayType { get; set; }
    }

    /// <summary>
    /// Value type of ManagerLists and MappedManagerLists.
    /// </summary>
    public class Manager
    {
        public string ManagerIP { get; set; }
        public string DatabaseIP { get; set; }
        public string DatabaseName { get; set; }
        public string ConnectionString { get; set; }
        public string Version { get; set; }
    }

    public class UserDetails
    {
        public string UserId { get; set; }
        public string GroupId { get; set; }
        public string OdinGroupId { get; set; }
        public short CategoryId { get; set; }
        public byte Status { get; set; }
        /// <summary>
        /// Positional: manager IP, mobile, e-mail, then device id.
        /// </summary>
        public List<string> DeliveryAddresses { get; set; }
        public int OnlineStatus { get; set; }
        public string FName { get; set; }
        public string LName { get; set; }
        public string DealerCode { get; set; }

        /// <summary>
        /// Copies the values of a reloaded user into this stored instance and returns it.
        /// </summary>
        public UserDetails updateDetails(UserDetails newDetails)
        {
            UserId = newDetails.UserId;
            GroupId = newDetails.GroupId;
            OdinGroupId = newDetails.OdinGroupId;
            CategoryId = newDetails.CategoryId;
            Status = newDetails.Status;
            // The list reference is taken over, not copied, so this instance and newDetails share
            // one list afterwards.
            DeliveryAddresses = newDetails.DeliveryAddresses;
            OnlineStatus = newDetails.OnlineStatus;
            FName = newDetails.FName;
            LName = newDetails.LName;
            DealerCode = newDetails.DealerCode;
            return this;
        }
    }

    /// <summary>
    /// One entry of a subscription list, carried in eBuzzMessage.SubscribedUsers.
    /// </summary>
    public class UserInfo
    {
        public string UserId { get; set; }
        public string GroupId { get; set; }
        public List<int> ChannelIds { get; set; }
        public UserDetails UserDetail { get; set; }
        public string OnlineOption { get; set; }
    }

    /// <summary>
    /// Key of the subscription lists; two keys are equal when their fields are equal.
    /// </summary>
    public struct UserInfoKey
    {
        /// <summary>
        /// Equality and hashing come from the struct's default field-by-field comparison, and the
        /// strings compare by content and case, so "u1" and "U1" make two different keys.
        /// </summary>
        public string UserId;
        public string GroupId;
    }

    /// <summary>
    /// Key of the dealer code list; two keys are equal when their fields are equal.
    /// </summary>
    public struct UserDealerInfoKey
    {
        public string UserId;
        public string GroupId;
        /// <summary>
        /// Part of the key, so the same user and group under two manager IPs hold two separate
        /// entries.
        /// </summary>
        public string ManagerIP;
    }

    public class UserDealerInfo
    {
        public string UserId { get; set; }
        public string GroupId { get; set; }
        public string DealerCode { get; set; }
    }

    /// <summary>
    /// Result of ProcessMessage: one message meant for all the users in SubscribedUsers;
    /// GeneralMessageCategory sets RecDataTime from the local DateTime.Now.
    /// </summary>
    public class eBuzzMessage
    {
        public string MessageCatCode { get; set; }
        public DateTime RecDataTime { get; set; }
        public string Subject { get; set; }
        public string MessageContent { get; set; }
        public List<UserInfo> SubscribedUsers { get; set; }
        public int[] PreferredChannelIds { get; set; }
        public int[] ApplicableChannelIds { get; set; }
        public int[] PreferredChannelTemplateIds { get; set; }
        public int[] PreferredGatewayIds { get; set; }
        public bool ThirdPartySender { get; set; }
        public bool HideMsg { get; set; }
        public string SenderName { get; set; }
        public string AlternateMsg { get; set; }
        public string PreferredSMSVendor { get; set; }
        public string ODINCatList { get; set; }
        public string Topic { get; set; }
        public ArrayList AdditionParams { get; set; }
        public int OnlineMsgCode { get; set; }
        public char ODINHeaderIndicator { get; set; }
        public eBuzzMessage ChildMessage { get; set; }
        public List<eBuzzMessage> SlicedMessages { get; set; }
    }

    /// <summary>
    /// One delivery to one user on one channel; OutBoundChannel posts ChannelId, MessageCatCode,
    /// UserId, DeliveryAddress, Subject and MessageContent, and MessageLogger stores UserId,
    /// GroupId, ChannelId, MessageCatCode, DeliveryAddress and MessageContent.
    /// </summary>
    public class eBuzzOutBoundMessage
    {
        public DateTime RecDateTime { get; set; }
        public string UserId { get; set; }
        public string GroupId { get; set; }
        public string DealerCode { get; set; }
        public string Subject { get; set; }
        public int ChannelId { get; set; }
        /// <summary>
        /// OutBoundChannel sends it as the "To" form field.
        /// </summary>
        public string DeliveryAddress { get; set; }
        public string MessageCatCode { get; set; }
        public string MessageContent { get; set; }
        public int PreferredChannelTemplateId { get; set; }
        public int PreferredGatewayId { get; set; }
        public List<UserDealerInfo> UserList { get; set; }
        public bool ThirdPartySender { get; set; }
        public string SenderName { get; set; }
        public ArrayList AdditionParams { get; set; }
        public bool HideMsg { get; set; }
        public string AlternateMsg { get; set; }
        public string PreferredSMSVendor { get; set; }
        public int OnlineMsgCode { get; set; }
        public string FName { get; set; }
        public string LName { get; set; }
        public char ODINHeaderIndicator { get; set; }
    }
}
