/*
 * Reads encrypted connection settings from a file, creates the database handles, and fills the
 * static caches on BaseMessageCategory, ChannelManager and GenericConfigManager. Those caches hold
 * message categories, channels and gateways, managers, users, dealer codes and subscriptions.
 * Initialize must run first, since every loader goes through dbWebAdmin. PrepareManagerList must
 * come before PrepareUserDetails, because dealer codes are read from each mapped manager, and
 * users and categories must both be loaded before PrepareUserSubscriptions links them.
 * GetUpdatedData fetches incremental rows, and UpdateMsgCat, UpdateUserDetails and
 * UpdateUserSubscriptions merge such tables into the live dictionaries instead of rebuilding them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using eBuzz.BaseClassesNStructs;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace eBuzz.Common
{
    /// <summary>
    /// Every member is static, so the connection strings and Database handles are process-wide and
    /// are replaced whole whenever Initialize runs again.
    /// </summary>
    public class DataManager
    {
        /// <summary>
        /// Names given to the three tables that GetUpdatedData puts into its DataSet, so each can
        /// be looked up with DataSet.Tables[name].
        /// </summary>
        public const string TABLE_MSGCAT = "MsgCat";
        public const string TABLE_USER_DETAILS = "Userdetails";
        public const string TABLE_USER_SUBCRIPTION = "UserSubcription";

        /// <summary>
        /// Filled by ReadConnectionStrings from the WEBADMIN and ODIN records of the config file,
        /// with pooling options appended; both stay empty until Initialize has run.
        /// </summary>
        public static string WEBADMIN_CONN_STRING = string.Empty;
        public static string ODIN_CONN_STRING = string.Empty;
        public static string CONFIGPATH = string.Empty;
        /// <summary>
        /// Maps sDefaultProductType to sDescription. GetProductTypeMaster only calls TryAdd and
        /// never clears it, so a code already present keeps its first description across reloads.
        /// </summary>
        public static ConcurrentDictionary<string, string> ProductTypeMaster = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Both handles are created by Initialize. Every stored-procedure call in this class goes
        /// through dbWebAdmin, so a loader called before Initialize has no database to use.
        /// </summary>
        public static Database dbWebAdmin;
        public static Database dbOdin;

        //Get Values from the record
        private static string[] Getvalues(string strLine)
        {
            // Splits a 'KEY|value' record on the pipe, and callers read elements [0] and [1]. A
            // record without a pipe gives a one-element array, so indexing [1] throws; for 'A|B|C'
            // only 'B' is kept as the value.
            return strLine.Split('|');
        }

        private static void ReadConnectionStrings()
        {
            // Declared outside the try so that the finally block can close the reader even when
            // decryption or parsing throws partway through the file.
            StreamReader sr = null;
            try
            {
                string strLine = string.Empty;
                System.Collections.Hashtable hstValues = new System.Collections.Hashtable();
                sr = new StreamReader(CONFIGPATH);
                // Each physical line is decrypted on its own, and the plaintext may itself hold
                // several records separated by '\n'. Every piece must contain a pipe. A blank
                // piece, such as the one after a trailing '\n', has no [1] element, and the
                // resulting exception aborts the whole read through the catch below.
                while (!sr.EndOfStream)
                {
                    strLine = sr.ReadLine();
                    //Decrypt the file contents
                    strLine = CommonMethods.DecryptPassword(strLine);
                    //Check if the string is not empty or not
                    if (!string.IsNullOrEmpty(strLine.Trim()))
                    {
                        //Split lines
                        string[] arrayLines = strLine.Split('\n');
                        //Process the split records
                        for (int i = 0; i < arrayLines.Length; i++)
                        {
                            // The Hashtable indexer overwrites, so when a key appears twice the
                            // last record read wins. Getvalues splits the same text twice, once
                            // for the key and once for the value.
                            hstValues[Getvalues(arrayLines[i])[0]] = Getvalues(arrayLines[i])[1];
                        }
                    }
                }
                // Both the WEBADMIN and ODIN records are required. A missing key gives null from
                // the Hashtable, so ToString throws and the exception is logged and rethrown. The
                // suffix turns on ADO.NET pooling with at most 100 and at least 50 pooled
                // connections for each distinct connection string.
                WEBADMIN_CONN_STRING = hstValues["WEBADMIN"].ToString() + ";Pooling=true;Max Pool Size=100;Min Pool Size=50";
                ODIN_CONN_STRING = hstValues["ODIN"].ToString() + ";Pooling=true;Max Pool Size=100;Min Pool Size=50";
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "ReadConnectionStrings", ex.ToString());
                // The bare rethrow keeps the original stack trace, and Initialize then logs the
                // same failure a second time before passing it on.
                throw;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }
        /// <summary>
        /// Stores the path in CONFIGPATH first, because ReadConnectionStrings reads it from that
        /// static field rather than from a parameter. Both CreateDatabase calls then depend on the
        /// strings that method fills.
        /// </summary>
        public static void Initialize(string strCONFIGPATH)
        {
            try
            {
                CONFIGPATH = strCONFIGPATH;
                ReadConnectionStrings();
                //initialize DBObjects                
                dbWebAdmin = DatabaseFactory.CreateDatabase(WEBADMIN_CONN_STRING, true);
                dbOdin = DatabaseFactory.CreateDatabase(ODIN_CONN_STRING, true);
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "Initialize", ex.ToString());
                throw ex;
            }
        }
        #region MessageCatergory

        /// <summary>
        /// Does a full, non-incremental load and replaces MessageCatInfoList with a fresh
        /// dictionary. Rows whose assembly or class cannot be loaded are left out of the new list.
        /// </summary>
        public static void PrepareMsgCatTypes()
        {
            BaseMessageCategory.MessageCatInfoList = CreateMessageCategories(GetMsgCatFromDB());
        }

        /// <summary>
        /// Builds the incremental refresh snapshot. Categories, user details and subscriptions come
        /// back as named tables for the caller to merge, while dealer codes are merged straight
        /// into BaseMessageCategory.UserDealerDetails here. On failure the error is logged and the
        /// DataSet holds only the tables added before the failure.
        /// </summary>
        public static DataSet GetUpdatedData()
        {
            DataSet updatedData = new DataSet();
            try
            {
                //Prepare MsgCat List
                DataTable dtMsgCat = GetMsgCatFromDB(true);
                dtMsgCat.TableName = TABLE_MSGCAT;
                // Copy is needed because the table still belongs to the DataSet that
                // ExecuteDataSet returned. A DataTable can sit in only one DataSet at a time, so
                // adding it directly would throw.
                updatedData.Tables.Add(dtMsgCat.Copy());
                //Get Dealer details
                ConcurrentDictionary<UserDealerInfoKey, string> updatedDealerDetails = GetUserDealerDetails(true);
                // AddOrUpdate overwrites the code of an existing key and adds new keys, but it
                // never removes entries. Dealers absent from the incremental rows therefore keep
                // their last loaded code.
                Parallel.ForEach(updatedDealerDetails, element =>
                {
                    BaseMessageCategory.UserDealerDetails.AddOrUpdate(element.Key, element.Value, (key, oldvalue) => element.Value);
                });
                //Prepare UserLists
                DataTable dtUserDetails = GetUserDetailsFromDB(true);
                dtUserDetails.TableName = TABLE_USER_DETAILS;
                updatedData.Tables.Add(dtUserDetails.Copy());
                //Prepare Subscription Lists
                DataTable dtUserSubscription = GetUserSubscriptionFromDB(true);
                dtUserSubscription.TableName = TABLE_USER_SUBCRIPTION;
                updatedData.Tables.Add(dtUserSubscription.Copy());
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetUpdatedData", ex.ToString());
            }
            return updatedData;
        }

        /// <summary>
        /// Merges an incremental category table into the live lists. Inactive codes are removed
        /// from MessageCatInfoList together with their SubscriptionLists entry. Active codes are
        /// added, or merged through the existing object's updateDetails, whose return value becomes
        /// the stored entry.
        /// </summary>
        public static bool UpdateMsgCat(DataTable dtMsgCat)
        {
            try
            {
                // A row whose assembly or class fails to load never reaches updateMsgCatList. Such
                // a category is therefore neither removed nor updated, even when its bActive is
                // false.
                ConcurrentDictionary<string, MessageCategoryInfo> updateMsgCatList = CreateMessageCategories(dtMsgCat);

                // The removal pass runs before the add-or-update pass. The two passes touch
                // different codes, because CreateMessageCategories keeps only one row per code and
                // each row is either active or not.
                Parallel.ForEach(updateMsgCatList.Where(element => !element.Value.IsActive).Select(element => element.Key), (item) =>
                {
                    MessageCategoryInfo temp;
                    BaseMessageCategory.MessageCatInfoList.TryRemove(item, out temp);

                    ConcurrentDictionary<UserInfoKey, UserInfo> temp1;
                    BaseMessageCategory.SubscriptionLists.TryRemove(item, out temp1);
                });

                Parallel.ForEach(updateMsgCatList.Where(element => element.Value.IsActive), (item) =>
                {
                    BaseMessageCategory.MessageCatInfoList.AddOrUpdate(item.Key, item.Value, (key, oldvalue) => oldvalue.updateDetails(item.Value));
                });
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "UpdateMsgCat", ex.ToString());
            }
            return true;
        }

        #endregion
        #region ProductTypeDB

        /// <summary>
        /// Adds every product type returned by stp_GetDynamicProductTypes. TryAdd skips keys that
        /// are already present, so a description changed in the database does not replace the
        /// cached one. A failure is logged and rethrown.
        /// </summary>
        public static void GetProductTypeMaster()
        {
            try
            {
                DataSet ds = dbWebAdmin.ExecuteDataSet(CommandType.StoredProcedure, "stp_GetDynamicProductTypes");

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    ProductTypeMaster.TryAdd(Convert.ToString(dr["sDefaultProductType"]), Convert.ToString(dr["sDescription"]));
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetProductTypeMaster", ex.ToString());
                throw ex;
            }
        }

        #endregion 

        #region MessageCategory functionality
        /// <summary>
        /// Values are bound to the procedure's parameters by position through the Enterprise
        /// Library params overload, so their order must match its parameter list. bIncremental is
        /// false for the full load in PrepareMsgCatTypes and true when called from GetUpdatedData.
        /// </summary>
        private static DataTable GetMsgCatFromDB(bool bIncremental = false)
        {
            DataTable retVal = new DataTable();
            try
            {
                //Parameters has been changed...
                //Incremental  --1
                //InstantName --2
                //System User Name --3
               
                retVal = dbWebAdmin.ExecuteDataSet("stp_MUGetMessageCategory", bIncremental, GenericConfigManager.EBUZZ_INSTANTS_NAME, "MANUAL-RECO").Tables[0];
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetMsgCatFromDB", ex.ToString());
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Turns each category row into a MessageCategoryInfo keyed by sMsgCatCode and loads its
        /// handler class by reflection. Each row runs in its own try, so a bad cast or a missing
        /// file drops only that row. When a code repeats, TryAdd keeps the first row.
        /// </summary>
        private static ConcurrentDictionary<string, MessageCategoryInfo> CreateMessageCategories(DataTable dtMsgCat)
        {
            ConcurrentDictionary<string, MessageCategoryInfo> retVal = new ConcurrentDictionary<string, MessageCategoryInfo>();
            // Get the folder path of current executable.
            string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            foreach (DataRow dr in dtMsgCat.Rows)
            {
                try
                {
                    MessageCategoryInfo msgCatInfo = new MessageCategoryInfo();
                    msgCatInfo.MessageCategoryId = (int)dr["nMsgCatId"];
                    msgCatInfo.MessageCategoryCode = (string)dr["sMsgCatCode"];
                    msgCatInfo.AssemblyFileName = folderPath + "\\" + (string)dr["sAssemblyFileName"];
                    msgCatInfo.AssemblyClassName = (string)dr["sAssemblyClassName"];
                    msgCatInfo.IsOdinDependent = (bool)dr["bOdinDependent"];
                    msgCatInfo.IsSystemDefined = (bool)dr["bSystemMsgCat"];
                    msgCatInfo.IsActive = (bool)dr["bActive"];
                    // LoadFrom throws when the file is missing, which the row's catch handles.
                    // GetType returns null when the file loads but lacks the class; that case is
                    // logged here and the row is skipped. Because the assembly is loaded before
                    // bActive is used, inactive rows also need a loadable handler to appear in the
                    // result.
                    msgCatInfo.MessageCategoryType = Assembly.LoadFrom(msgCatInfo.AssemblyFileName).GetType(msgCatInfo.AssemblyClassName);
                    if (msgCatInfo.MessageCategoryType == null)
                    {
                        LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "CreateMessageCategories", "Failed to load class " + msgCatInfo.AssemblyClassName + "from file " + msgCatInfo.AssemblyFileName);
                        continue;
                    }

                    msgCatInfo.FormatterText = (string)dr["sFormaterText"];
                    msgCatInfo.SMSVenderId = (string)dr["sSMSVendor"];
                    // These are exact unboxing casts, so the columns must arrive as string and
                    // byte values. Any other column type throws InvalidCastException, and the row
                    // is dropped.
                    msgCatInfo.TradeMessageType = (byte)dr["nTradeMsgType"];
                    retVal.TryAdd(msgCatInfo.MessageCategoryCode, msgCatInfo);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "CreateMessageCategories", ex.ToString());
                }
            }
            return retVal;
        }

        #endregion
        #region ChannelGateway Functionality
        /// <summary>
        /// Rebuilds ChannelManager.ChannelInfoList from channel-gateway mapping rows, where each
        /// row describes one channel-gateway pair. Clear runs only after the query succeeds, so a
        /// failed query leaves the old list in place and rethrows. The first row for a channel
        /// creates its ChannelInfo; later rows for the same channel only append a GatewayInfo.
        /// </summary>
        public static void PrepareChannelsAndGateways()
        {
            Dictionary<string, ChannelInfo> ChannelInfoList;
            DataTable dtChannelGateways;
            string folderPath;
            try
            {
                DataSet ds = dbWebAdmin.ExecuteDataSet(CommandType.StoredProcedure, "stp_MUGetChannelGetwayMapping");
                ChannelInfoList = ChannelManager.ChannelInfoList;
                ChannelInfoList.Clear();

                dtChannelGateways = ds.Tables[0];

                folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "PrepareChannelsAndGateways", ex.ToString());
                throw ex;
            }
            DataTable dtDistinctChannels = null;
            // The loop walks the rows returned by CommonMethods.GetFilteredChannelMaster rather
            // than the raw result. Each of those rows must still carry both channel and gateway
            // columns, because the loop reads both.
            dtDistinctChannels = CommonMethods.GetFilteredChannelMaster(dtChannelGateways);

            foreach (DataRow dr in dtDistinctChannels.Rows)
            {
                try
                {
                    ChannelInfo chInfo = new ChannelInfo();
                    // The name is trimmed at the end before the lookup, so 'SMS ' and 'SMS' land
                    // in the same entry.
                    string channelName = ((string)dr["sChannelName"]).TrimEnd();

                    // Only active channels are stored in ChannelInfoList, so every row of an
                    // inactive channel builds a fresh ChannelInfo and its gateways are discarded
                    // with it. When the channel class fails to load, the row is skipped, and the
                    // next row of that channel tries the load again.
                    bool channelAlreadyAdded = ChannelInfoList.ContainsKey(channelName);
                    if (!channelAlreadyAdded)
                    {
                        //Prepare Gateway List for the channel..
                        chInfo.MappedGateways = new List<GatewayInfo>();

                        chInfo.ChannelId = (int)dr["nChannelId"];
                        chInfo.ChannelName = channelName;
                        chInfo.ChannelDesc = (string)dr["sChannelDesc"];
                        chInfo.IsActive = (bool)dr["ChannelActiveStatus"];
                        chInfo.IsInBound = (bool)dr["bInBound"];
                        int numberOfThreads = 1;
                        // The thread count is the constant 1, and the conditional raises anything
                        // below 1 up to 1.
                        chInfo.NumberOfThreads = numberOfThreads < 1 ? 1 : numberOfThreads;

                        chInfo.AssemblyFileName = folderPath + "\\" + (string)dr["sAssemblyFileName"];
                        chInfo.AssemblyClassName = (string)dr["sAssemblyClassName"];

                        chInfo.ChannelType = Assembly.LoadFrom(chInfo.AssemblyFileName).GetType(chInfo.AssemblyClassName);
                        if (chInfo.ChannelType == null)
                        {
                            LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "PrepareChannelsAndGateways", "Failed to load Channel class " + chInfo.AssemblyClassName + "from file " + chInfo.AssemblyFileName);
                            continue;
                        }
                    }
                    else
                    {
                        // The stored entry is reused, so the gateway added below goes into the
                        // same MappedGateways list that ChannelInfoList already holds.
                        chInfo = ChannelInfoList[(channelName)];
                    }
                    GatewayInfo gwInfo = new GatewayInfo();
                    gwInfo.GatewayId = (int)dr["nGatewayId"];
                    gwInfo.GatewayName = ((string)dr["sGatewayName"]).TrimEnd();
                    gwInfo.GatewayDesc = (string)dr["sGatewayDesc"];
                    gwInfo.GatewayParameters = (string)dr["sGatewayParameters"];
                    gwInfo.IsActive = (bool)dr["GatewayActiveStatus"];

                    gwInfo.AssemblyFileName = folderPath + "\\" + (string)dr["sGatewayAssemblyFileName"];
                    gwInfo.AssemblyClassName = (string)dr["sGatewayAssemblyClassName"];
                    gwInfo.GatewayType = Assembly.LoadFrom(gwInfo.AssemblyFileName).GetType(gwInfo.AssemblyClassName);
                    // Unlike a channel class, a missing gateway class is only logged. The
                    // GatewayInfo is still added, with a null GatewayType.
                    if (gwInfo.GatewayType == null)
                    {
                        LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "PrepareChannelsAndGateways", "Failed to load Gateway class " + gwInfo.AssemblyClassName + "from file " + gwInfo.AssemblyFileName);
                    }

                    chInfo.MappedGateways.Add(gwInfo);

                    // A channel is published only on its first row, and only when it is active.
                    // Its address index is taken from that same row, so nDeliveryAddressIndex on
                    // later rows of the channel is ignored.
                    if (!channelAlreadyAdded && chInfo.IsActive)
                    {
                        ChannelInfoList.Add(chInfo.ChannelName, chInfo);
                        // A channel that delivers to users maps to its slot in DeliveryAddresses.
                        if (dr["nDeliveryAddressIndex"] != DBNull.Value)
                        {
                            // The index points into UserDetails.DeliveryAddresses as built in
                            // CreateUserDetails: 0 is the manager IP, 1 the mobile number, 2 the
                            // email, and 3 the device id when the push-notification license is on.
                            // A value of 2 therefore ties this channel to the email slot.
                            ChannelManager.ChannelAddressIndexMap[chInfo.ChannelId] = Convert.ToInt32(dr["nDeliveryAddressIndex"]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "PrepareChannelsAndGateways", ex.ToString());
                }
            }
        }
        #endregion
        #region ODIN Manager Functionality
        /// <summary>
        /// Reloads ManagerLists with every active manager whose version query succeeds.
        /// MappedManagerLists then gets either all of them or, when bMultiInstants is true, only
        /// those whose IP appears in AssgnedManagers. Both lists are cleared before the try, so a
        /// failure leaves them partly filled or empty rather than holding the previous data.
        /// </summary>
        public static void PrepareManagerList(bool bMultiInstants, string[] AssgnedManagers)
        {
            BaseMessageCategory.MappedManagerLists.Clear();
            BaseMessageCategory.ManagerLists.Clear();
            try
            {
                foreach (DataRow dr in GetOdinManagerMaster(true).Rows)
                {
                    string managerIp = dr["sManagerIP"].ToString().Trim();
                    string databaseIp = dr["sDBIP"].ToString().Trim();
                    string databaseName = dr["sDBName"].ToString().Trim();
                    // The password column is passed through CommonMethods.DecryptPassword just
                    // before the connection string is built. The same string is stored on the
                    // Manager, where GetUserDealerDetails and
                    // GetMappedOdinManagerConnectionStrings read it later.
                    string strConnectionString = "Server=" + databaseIp + "; DATABASE=" + databaseName + "; UID=" + dr["sDBLoginId"].ToString().Trim() + "; PWD=" + CommonMethods.DecryptPassword(dr["sDBPassword"].ToString().Trim()) + ";";

                    Manager odinManager = new Manager();
                    odinManager.ManagerIP = managerIp;
                    odinManager.DatabaseIP = databaseIp;
                    odinManager.DatabaseName = databaseName;
                    odinManager.ConnectionString = strConnectionString;

                    //Get the Manager version....
                    try
                    {
                        Database dbOdinManager = DatabaseFactory.CreateDatabase(strConnectionString, true);
                        // A manager whose database cannot be reached, or whose version query
                        // fails, is skipped entirely. It then appears in neither list, and its
                        // users get no dealer codes.
                        odinManager.Version = Convert.ToString(dbOdinManager.ExecuteScalar(CommandType.StoredProcedure, "stp_GetUserManagerVersion")).Trim();
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "PrepareManagerList", "Failed to get Manager version for ManagerIP - " + managerIp + ": " + ex.ToString());
                        continue;
                    }

                    // Dictionary.Add throws on a repeated sManagerIP. The outer catch logs the
                    // exception and no later rows are read, so the managers after the repeated one
                    // are missing from both lists.
                    BaseMessageCategory.ManagerLists.Add(managerIp, odinManager);
                }

                // With AssgnedManagers holding A and C and loaded managers A, B and C,
                // MappedManagerLists ends up with A and C. An assigned IP that failed to load is
                // simply absent.
                if (bMultiInstants)
                {
                    //Here we are copying only assigned managers for this instants
                    Dictionary<string, Manager> ManagerInstantsList = BaseMessageCategory.ManagerLists
                        .Where(entry => AssgnedManagers.Contains(entry.Key))
                        .ToDictionary(x => x.Key, x => x.Value);

                    foreach (var item in ManagerInstantsList.Values)
                    {
                        BaseMessageCategory.MappedManagerLists.Add(item.ManagerIP, item);
                    }
                }
                else
                {
                    foreach (var item in BaseMessageCategory.ManagerLists.Values)
                    {
                        BaseMessageCategory.MappedManagerLists.Add(item.ManagerIP, item);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "PrepareManagerList", ex.ToString());
            }
        }
        #endregion
        #region User Functionality

        /// <summary>
        /// Order matters here. UserDealerDetails must be replaced first, because CreateUserDetails
        /// reads it to fill each user's DealerCode, and it finds codes only for managers already in
        /// MappedManagerLists. Returns false after logging when either load throws.
        /// </summary>
        public static bool PrepareUserDetails()
        {
            try
            {
                BaseMessageCategory.UserDealerDetails = GetUserDealerDetails();
                BaseMessageCategory.UserDetailsLists = CreateUserDetails(GetUserDetailsFromDB());
                LogWriter.WriteInfoLog("DataManager.cs", "PrepareUserDetails count :" + BaseMessageCategory.UserDetailsLists.Count);
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "PrepareUserDetails", ex.ToString());
                return false;
            }
            return true;
        }

        private static DataTable GetUserDetailsFromDB(bool bIncremental = false)
        {
            DataTable retVal = new DataTable();
            try
            {
                // bIncremental selects between full and incremental rows. The third value passes
                // the push-notification license flag, which also decides in CreateUserDetails
                // whether DeviceId is read.
                retVal = dbWebAdmin.ExecuteDataSet("stp_MUGetUserDetails", bIncremental, GenericConfigManager.EBUZZ_INSTANTS_NAME, CommonMethods.bisPushNotificationLicenseOn).Tables[0];
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetUserDetailsFromDB", ex.ToString());
                throw ex;
            }
            return retVal;
        }
        /// <summary>
        /// Merges incremental user rows into UserDetailsLists, then adds new users to the
        /// MSGCAT_ALL subscription list. Keys already in MSGCAT_ALL are left alone, so a user whose
        /// login group changed gets a second entry under the new key beside the old one.
        /// PrepareUserSubscriptions must have created MSGCAT_ALL first; otherwise the lookup yields
        /// null, the loop throws, and false is returned.
        /// </summary>
        public static bool UpdateUserDetails(DataTable dtUserDetails)
        {
            try
            {
                ConcurrentDictionary<int, UserDetails> updatedUserDetails = CreateUserDetails(dtUserDetails);

                Parallel.ForEach(updatedUserDetails, element =>
                {
                    BaseMessageCategory.UserDetailsLists.AddOrUpdate(element.Key, element.Value, (key, oldvalue) => oldvalue.updateDetails(element.Value));
                });

                ConcurrentDictionary<UserInfoKey, UserInfo> updateSubscriptionDetails = CreateSubscribedUsersMsgCatAll(updatedUserDetails);
                ConcurrentDictionary<UserInfoKey, UserInfo> msgCatAllSubscriptionDetails;
                BaseMessageCategory.SubscriptionLists.TryGetValue("MSGCAT_ALL", out msgCatAllSubscriptionDetails);

                foreach (UserInfoKey key in updateSubscriptionDetails.Keys)
                {
                    if (!msgCatAllSubscriptionDetails.ContainsKey(key))
                    {
                        UserInfo item;
                        updateSubscriptionDetails.TryGetValue(key, out item);
                        msgCatAllSubscriptionDetails.TryAdd(key, item);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "UpdateUserDetails", ex.ToString());
                return false;
            }
            return true;
        }


        private static DataTable GetUserSubscriptionFromDB(bool bIncremental = false)
        {
            DataTable retVal = new DataTable();
            try
            {
                //since we are copying earlier loaded user details, here we are passing null for ODIN Details

                retVal = dbWebAdmin.ExecuteDataSet("stp_MUGetUserChannelDetails", null, null, bIncremental, GenericConfigManager.EBUZZ_INSTANTS_NAME).Tables[0];
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetUserSubscriptionFromDB", ex.ToString());
                throw ex;
            }
            return retVal;
        }

        /// <summary>
        /// Rebuilds SubscriptionLists from scratch. MSGCAT_ALL gets every loaded user with an empty
        /// channel list, and each code in MessageCatInfoList gets its subscribers from one shared
        /// subscription table. PrepareMsgCatTypes and PrepareUserDetails must have run first,
        /// because both of their dictionaries are read here.
        /// </summary>
        public static bool PrepareUserSubscriptions()
        {
            try
            {
               
                DataTable dtUserSubscriptions = GetUserSubscriptionFromDB();
                ConcurrentDictionary<UserInfoKey, UserInfo> subscribedUserMsgCatAll;

                //Clear the Subscription Lists...
                BaseMessageCategory.SubscriptionLists.Clear();

                //Since we are loading earlier loaded user details to MSGCAT_ALL instead calling CreateSubscribedUsersMsgCatAll, we will sett this to MSGCAT_ALL subscription
                subscribedUserMsgCatAll = CreateSubscribedUsersMsgCatAll(BaseMessageCategory.UserDetailsLists);
                // SubscriptionLists is emptied in place rather than swapped. Readers therefore see
                // missing categories from the Clear above until each TryAdd here completes.
                BaseMessageCategory.SubscriptionLists.TryAdd("MSGCAT_ALL", subscribedUserMsgCatAll);

                foreach (string code in BaseMessageCategory.MessageCatInfoList.Keys)
                {
                    ConcurrentDictionary<UserInfoKey, UserInfo> subscribedUsersForMsgCat;
                    MessageCategoryInfo msgCatInfo;

                    BaseMessageCategory.MessageCatInfoList.TryGetValue(code, out msgCatInfo);
                    // Every category filters the same table with DataTable.Select. IsOdinDependent
                    // decides which group column forms the key, matching the key that
                    // UpdateUserSubscriptions builds later.
                    subscribedUsersForMsgCat = GetSubscribedUsersForMsgCat(code, msgCatInfo.IsOdinDependent, dtUserSubscriptions);
                    BaseMessageCategory.SubscriptionLists.TryAdd(code, subscribedUsersForMsgCat);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "PrepareUserSubscriptions", ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies an incremental subscription table in two passes: rows with bActive = 0 remove a
        /// channel first, then rows with bActive = 1 add users or channels. For a user holding
        /// channels [1, 3], an inactive row for channel 3 leaves [1]. A further inactive row for
        /// channel 1 empties the list and removes the user from that category.
        /// </summary>
        public static bool UpdateUserSubscriptions(DataTable dtUserSubscription)
        {
            try
            {
                //Delete record if any coming as inactive from DB...
                DataView dvSubscription = dtUserSubscription.DefaultView;
                // RowFilter is set on the table's shared DefaultView, and ToTable copies the
                // filtered rows, so the loop walks a snapshot. The view keeps the last filter
                // after the method returns.
                dvSubscription.RowFilter = "bActive = 0";
                foreach (DataRow dr in dvSubscription.ToTable().Rows)
                {
                    string msgCatCode = dr["sMsgCatCode"].ToString();
                    ConcurrentDictionary<UserInfoKey, UserInfo> userInfoDictionary;
                    MessageCategoryInfo msgCatInfo;
                    BaseMessageCategory.MessageCatInfoList.TryGetValue(msgCatCode, out msgCatInfo);
                    BaseMessageCategory.SubscriptionLists.TryGetValue(msgCatCode, out userInfoDictionary);

                    // Removals are skipped for unknown categories and for categories with no
                    // subscribers, since neither has an entry to remove.
                    if (msgCatInfo != null && userInfoDictionary != null && userInfoDictionary.Count > 0)
                    {
                        UserInfoKey userInfoKey;

                        // The key must be built exactly as in GetSubscribedUsersForMsgCat:
                        // trimmed, and taken from sODINGroupId or sLoginGroupId according to
                        // IsOdinDependent. Otherwise the lookup below misses and the removal does
                        // nothing.
                        if (msgCatInfo.IsOdinDependent)
                        {
                            userInfoKey.GroupId = dr["sODINGroupId"] != DBNull.Value ? dr["sODINGroupId"].ToString().Trim() : null;
                        }
                        else
                        {
                            userInfoKey.GroupId = dr["sLoginGroupId"] != DBNull.Value ? dr["sLoginGroupId"].ToString().Trim() : null;
                        }
                        userInfoKey.UserId = dr["sLoginUserId"].ToString().Trim();

                        UserInfo userInfo;
                        userInfoDictionary.TryGetValue(userInfoKey, out userInfo);

                        if (userInfo != null)
                        {
                            int channelID = (int)dr["nChannelId"];
                            userInfo.ChannelIds.Remove(channelID);
                            if (userInfo.ChannelIds.Count == 0)
                            {
                                UserInfo temp;
                                userInfoDictionary.TryRemove(userInfoKey, out temp);
                            }
                        }
                    }
                }

                //Update Active Records alone....
                dvSubscription = dtUserSubscription.DefaultView;
                dvSubscription.RowFilter = "bActive = 1";
                foreach (DataRow dr in dvSubscription.ToTable().Rows)
                {

                    string msgCatCode = dr["sMsgCatCode"].ToString();
                    ConcurrentDictionary<UserInfoKey, UserInfo> userInfoDictionary;
                    MessageCategoryInfo msgCatInfo;
                    BaseMessageCategory.MessageCatInfoList.TryGetValue(msgCatCode, out msgCatInfo);
                    BaseMessageCategory.SubscriptionLists.TryGetValue(msgCatCode, out userInfoDictionary);

                    // A category missing from MessageCatInfoList is only logged. Its subscription
                    // rows are dropped, not kept for later.
                    if (msgCatInfo != null)
                    {
                        // A category that has no list yet gets an empty one added here. That
                        // happens, for example, to one that UpdateMsgCat added after the last full
                        // load.
                        if (userInfoDictionary == null)
                        {
                            userInfoDictionary = new System.Collections.Concurrent.ConcurrentDictionary<UserInfoKey, UserInfo>();
                            BaseMessageCategory.SubscriptionLists.TryAdd(msgCatCode, userInfoDictionary);
                        }

                        UserInfoKey userInfoKey;
                        if (msgCatInfo.IsOdinDependent)
                        {
                            userInfoKey.GroupId = dr["sODINGroupId"] != DBNull.Value ? dr["sODINGroupId"].ToString().Trim() : null;
                        }
                        else
                        {
                            userInfoKey.GroupId = dr["sLoginGroupId"] != DBNull.Value ? dr["sLoginGroupId"].ToString().Trim() : null;
                        }
                        userInfoKey.UserId = dr["sLoginUserId"].ToString().Trim();

                        UserInfo userInfo;
                        userInfoDictionary.TryGetValue(userInfoKey, out userInfo);

                        // A new user starts with only this row's channel, or -1 when nChannelId is
                        // null, and is linked to its UserDetails by nWAUserId. A user missing from
                        // UserDetailsLists is stored with a null UserDetail.
                        if (userInfo == null)
                        {
                            userInfo = new UserInfo();
                            userInfo.UserId = userInfoKey.UserId;
                            userInfo.GroupId = dr["sLoginGroupId"] != DBNull.Value ? ((string)dr["sLoginGroupId"]) : null;
                            userInfo.ChannelIds = new List<int>();

                            userInfo.ChannelIds.Add(dr["nChannelId"] != DBNull.Value ? (int)dr["nChannelId"] : -1);
                            UserDetails userDetails;
                            int userID = (int)dr["nWAUserId"];
                            BaseMessageCategory.UserDetailsLists.TryGetValue(userID, out userDetails);
                            userInfo.UserDetail = userDetails;
                            userInfoDictionary.TryAdd(userInfoKey, userInfo);
                        }
                        else
                        {
                            // For an existing user the channel is added only when absent, so
                            // replaying the same row leaves one copy. OnlineOption is refreshed on
                            // every active BULK_SMS row, even when that channel was already
                            // present.
                            int channelID = dr["nChannelId"] != DBNull.Value ? (int)dr["nChannelId"] : -1;
                            if (!userInfoDictionary[userInfoKey].ChannelIds.Contains(channelID))
                            {
                                userInfoDictionary[userInfoKey].ChannelIds.Add(channelID);
                            }

                            if (channelID == (int)eBuzz.CommonLibrary.WAEnums.WAChannelList.BULK_SMS)
                            {
                                userInfoDictionary[userInfoKey].OnlineOption = dr["sOnlineOption"].ToString();
                            }
                        }
                    }
                    else
                    {
                        LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "UpdateUserSubscriptions", "Message Category: " + msgCatCode + " is inactive/ invalid/ license does not exists for this message category.");
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "UpdateUserSubscriptions", ex.ToString());
                return false;
            }
            return true;
        }

        //Creates the dictionary list of users given the datatable containing user details....
        private static ConcurrentDictionary<int, UserDetails> CreateUserDetails(DataTable dtUserDetails)
        {
            // Builds one UserDetails per nWAUserId in parallel, with the worker count capped by
            // the DegreeOfParallelism app setting. Each row has its own try, so a row with a bad
            // cast is logged and left out. For a repeated nWAUserId, TryAdd keeps whichever row
            // finishes first, which depends on thread timing.
            ConcurrentDictionary<int, UserDetails> retVal = new ConcurrentDictionary<int, UserDetails>();
            LogWriter.WriteInfoLog("DataManager.cs", "CreateUserDetails Loading start.." + dtUserDetails.Rows.Count);

            Parallel.ForEach(dtUserDetails.AsEnumerable(), new ParallelOptions { MaxDegreeOfParallelism = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["DegreeOfParallelism"]) }, dr =>
            {
                try
                {
                    int nUserId = -1;
                    nUserId = (int)dr["nWAUserId"];
                    UserDetails userDetail = new UserDetails();
                    userDetail.UserId = dr["sLoginUserId"].ToString().Trim();
                    userDetail.GroupId = dr["sLoginGroupId"] != DBNull.Value ? (string)dr["sLoginGroupId"] : null;
                    userDetail.OdinGroupId = dr["sODINGroupId"] != DBNull.Value ? dr["sODINGroupId"].ToString().Trim() : null;
                    userDetail.CategoryId = (short)dr["UserCategory"];
                    userDetail.Status = (byte)dr["UserStatus"];
                    // DeliveryAddresses is positional: slot 0 holds the manager IP, 1 the mobile
                    // number, 2 the email, and slot 3 the device id only when the push license is
                    // on. A missing value is added as null rather than skipped, so later slots
                    // never shift, and ChannelAddressIndexMap relies on these positions.
                    userDetail.DeliveryAddresses = new List<string>();

                    string managerAddress = dr["sManagerIP"] != DBNull.Value ? dr["sManagerIP"].ToString().Trim() : null;
                    userDetail.DeliveryAddresses.Add(managerAddress);

                    // The mobile and email columns hold byte arrays, which
                    // CommonMethods.UnCompress turns into the stored strings.
                    userDetail.DeliveryAddresses.Add(dr["sMobileNo"] != DBNull.Value ? (CommonMethods.UnCompress((byte[])dr["sMobileNo"])) : null);
                    userDetail.DeliveryAddresses.Add(dr["sEmail"] != DBNull.Value ? (CommonMethods.UnCompress((byte[])dr["sEmail"])) : null);

                    if (CommonMethods.bisPushNotificationLicenseOn)
                    {
                        userDetail.DeliveryAddresses.Add(dr["DeviceId"] != DBNull.Value ? dr["DeviceId"].ToString() : null);
                    }

                    userDetail.OnlineStatus = (int)dr["nOnlineStatus"];

                    // FName and LName are optional columns. When the result set lacks them, the
                    // names stay null instead of the column indexer throwing.
                    if (dr.Table.Columns.Contains("FName"))
                        userDetail.FName = dr["FName"] != DBNull.Value ? dr["FName"].ToString().Trim() : null;
                    else
                        userDetail.FName = null;

                    if (dr.Table.Columns.Contains("LName"))
                        userDetail.LName = dr["LName"] != DBNull.Value ? dr["LName"].ToString().Trim() : null;
                    else
                        userDetail.LName = null;

                    // The lookup key mirrors the one in GetUserDealerDetails: user id, ODIN group
                    // id and manager IP. When no dealer matches, TryGetValue sets dealerCode to
                    // null, replacing the empty-string starting value.
                    UserDealerInfoKey uDInfoKey = new UserDealerInfoKey();
                    uDInfoKey.UserId = userDetail.UserId;
                    uDInfoKey.GroupId = userDetail.OdinGroupId;
                    uDInfoKey.ManagerIP = managerAddress;

                    string dealerCode = string.Empty;
                    BaseMessageCategory.UserDealerDetails.TryGetValue(uDInfoKey, out dealerCode);

                    userDetail.DealerCode = dealerCode;
                    retVal.TryAdd(nUserId, userDetail);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "CreateUserDetails", ex.ToString());
                }
            });
            LogWriter.WriteInfoLog("DataManager.cs", "CreateUserDetails -Loading end.");
            return retVal;
        }

        //Creates the subscription lists for ALL message category and returns the list...
        private static ConcurrentDictionary<UserInfoKey, UserInfo> CreateSubscribedUsersMsgCatAll(ConcurrentDictionary<int, UserDetails> UserDetailsLists)
        {
            // Wraps every user in a UserInfo with an empty channel list, keyed by login GroupId
            // and UserId. GroupId comes untrimmed from UserDetails, while UserId was trimmed
            // there. Two user ids that share both values collapse into one entry, the first one
            // enumerated.
            ConcurrentDictionary<UserInfoKey, UserInfo> retVal = new ConcurrentDictionary<UserInfoKey, UserInfo>();
            int curentUserId = -1;

            foreach (int key in UserDetailsLists.Keys)
            {
                try
                {
                    curentUserId = key;
                    UserDetails userDetail;
                    UserDetailsLists.TryGetValue(curentUserId, out userDetail);
                    UserInfoKey userInfokey;
                    userInfokey.GroupId = userDetail.GroupId;
                    userInfokey.UserId = userDetail.UserId;
                    UserInfo userInfo = new UserInfo();
                    userInfo.UserId = userInfokey.UserId;
                    userInfo.GroupId = userInfokey.GroupId;
                    userInfo.ChannelIds = new List<int>();
                    userInfo.UserDetail = userDetail;
                    retVal.TryAdd(userInfokey, userInfo);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "CreateSubscribedUsersMsgCatAll", ex.ToString());
                }
            }
            return retVal;
        }

        //Creates the subscription list for each message category and returns the list....
        private static ConcurrentDictionary<UserInfoKey, UserInfo> GetSubscribedUsersForMsgCat(string msgCatCode, bool bOdinDependent, DataTable dtUserSubscription)
        {
            // Builds one category's subscriber list, merging consecutive rows of the same
            // nWAUserId into one UserInfo with several channel ids. The merge compares only with
            // the previous row, so a user's rows must be adjacent. With rows for users 7, 7, 9,
            // the two 7 rows share one entry; with 7, 9, 7, the third row's TryAdd fails on the
            // existing key and its channel is lost.
            ConcurrentDictionary<UserInfoKey, UserInfo> retVal = new ConcurrentDictionary<UserInfoKey, UserInfo>();
            DataRow[] aRows = null;

            // MSGCAT_ALL takes every row unfiltered. Any other code selects only the rows whose
            // sMsgCatCode equals that code.
            if (msgCatCode != "MSGCAT_ALL")
            {
                aRows = dtUserSubscription.Select("sMsgCatCode = '" + msgCatCode + "'");
            }
            else
            {
                aRows = dtUserSubscription.Select();
            }

            int previousUserId = -1;
            int currentUserId = -1;
            // UserInfoKey is a struct, so each TryAdd stores its own copy of the values even
            // though this one variable is reassigned on every row.
            UserInfoKey userInfokey;

            foreach (DataRow dr in aRows)
            {
                try
                {

                    currentUserId = (int)dr["nWAUserId"];

                    // ODIN-dependent categories key users by ODIN group id, and others by login
                    // group id, trimmed. Removals and updates in UpdateUserSubscriptions build the
                    // same key, so both sides must change together.
                    if (bOdinDependent)
                    {
                        userInfokey.GroupId = dr["sODINGroupId"] != DBNull.Value ? dr["sODINGroupId"].ToString().Trim() : null;
                    }
                    else
                    {
                        userInfokey.GroupId = dr["sLoginGroupId"] != DBNull.Value ? dr["sLoginGroupId"].ToString().Trim() : null;
                    }
                    userInfokey.UserId = dr["sLoginUserId"].ToString().Trim();

                    if (currentUserId != previousUserId)
                    {
                        UserInfoKey userInfokeyCopy = userInfokey;
                        UserInfo userInfo = new UserInfo();
                        userInfo.UserId = userInfokeyCopy.UserId;
                        userInfo.GroupId = dr["sLoginGroupId"] != DBNull.Value ? (string)dr["sLoginGroupId"] : null;
                        userInfo.ChannelIds = new List<int>();
                        // A null nChannelId is recorded as channel -1.
                        userInfo.ChannelIds.Add(dr["nChannelId"] != DBNull.Value ? (int)dr["nChannelId"] : -1);
                        if (userInfo.ChannelIds.Contains((int)eBuzz.CommonLibrary.WAEnums.WAChannelList.BULK_SMS))
                        {
                            userInfo.OnlineOption = dr["sOnlineOption"] != "" ? (dr["sOnlineOption"]).ToString() : "";
                        }
                        UserDetails userDetails;
                        BaseMessageCategory.UserDetailsLists.TryGetValue(currentUserId, out userDetails);
                        userInfo.UserDetail = userDetails;
                        retVal.TryAdd(userInfokeyCopy, userInfo);
                        previousUserId = currentUserId;
                    }
                    else
                    {
                        // In this branch the key comes from the current row. If that row's group
                        // or login id differs from the user's first row, retVal has no such key,
                        // the indexer throws, and the row's catch logs the exception.
                        int channelID = dr["nChannelId"] != DBNull.Value ? (int)dr["nChannelId"] : -1;
                        if (!retVal[userInfokey].ChannelIds.Contains(channelID))
                        {
                            retVal[userInfokey].ChannelIds.Add(channelID);
                            //Added Online option....
                            if (channelID == (int)eBuzz.CommonLibrary.WAEnums.WAChannelList.BULK_SMS)
                            {
                                retVal[userInfokey].OnlineOption = dr["sOnlineOption"] != "" ? (dr["sOnlineOption"]).ToString() : "";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetSubscribedUsersForMsgCat", ex.ToString());
                }
            }
            return retVal;
        }
        #endregion  
        #region Odin Functionality

        //This function return the Dictionary of Manager having its ip as key and its version no as value.......
        public static Dictionary<string, string> GetManagerVersionList()
        {
            // Returns each active sManagerIP mapped to the version from stp_GetUserManagerVersion.
            // The version is queried before the duplicate check, so a repeated IP still reaches
            // its database before being logged and dropped, and the first entry stays. Unreachable
            // managers are logged and left out. If the manager table itself cannot be read, an
            // empty dictionary is returned.
            Dictionary<string, string> managerList = new Dictionary<string, string>();
            try
            {
                foreach (DataRow dr in GetOdinManagerMaster(true).Rows)
                {
                    string managerIp = dr["sManagerIP"].ToString().Trim();
                    string strConnectionString = "Server=" + dr["sDBIP"].ToString().Trim() + "; DATABASE=" + dr["sDBName"].ToString().Trim() + "; UID=" + dr["sDBLoginId"].ToString().Trim() + "; PWD=" + CommonMethods.DecryptPassword(dr["sDBPassword"].ToString().Trim()) + ";";
                    try
                    {
                        Database dbOdinManager = DatabaseFactory.CreateDatabase(strConnectionString, true);
                        string ManagerVersion = Convert.ToString(dbOdinManager.ExecuteScalar(CommandType.StoredProcedure, "stp_GetUserManagerVersion")).Trim();
                        if (managerList.ContainsKey(managerIp))
                        {
                            LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetManagerVersionList", "Duplicate ManagerIP: " + managerIp);
                            continue;
                        }
                        else
                        {
                            managerList.Add(managerIp, ManagerVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetManagerVersionList", "ManagerIP - " + managerIp + ": " + ex.ToString());
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetManagerVersionList", ex.ToString());
            }
            return managerList;
        }

        private static ConcurrentDictionary<UserDealerInfoKey, string> GetUserDealerDetails(bool bIncremental = false)
        {
            // Collects dealer codes from every manager in MappedManagerLists, so
            // PrepareManagerList must run first; with no mapped managers the result is empty.
            // Incremental loads pass EBUZZ_LAST_REFRESH_TIME as the procedure's argument. A
            // failing manager is logged and skipped.
            ConcurrentDictionary<UserDealerInfoKey, string> UserDealerDetails = new ConcurrentDictionary<UserDealerInfoKey, string>();
            try
            {
                DataTable dt = null;
                foreach (Manager managerInfo in BaseMessageCategory.MappedManagerLists.Values)
                {
                    try
                    {
                        Database dbOdinManager = DatabaseFactory.CreateDatabase(managerInfo.ConnectionString, true);
                        DataSet ds = null;
                        if (bIncremental)
                        {
                            ds = dbOdinManager.ExecuteDataSet("stp_GetUserDealerDetailsList", GenericConfigManager.EBUZZ_LAST_REFRESH_TIME);
                        }
                        else
                        {
                            ds = dbOdinManager.ExecuteDataSet("stp_GetUserDealerDetailsList");
                        }
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            // The manager IP is added as a column whose DefaultValue fills every
                            // existing row, so merged rows still show which manager each came
                            // from. Empty results are skipped before this point, so only tables
                            // that received the column are merged.
                            DataColumn dc = new DataColumn("sManagerIP", typeof(string));
                            dc.DefaultValue = managerInfo.ManagerIP;
                            ds.Tables[0].Columns.Add(dc);
                        }
                        else
                        {
                            continue;
                        }
                        if (dt == null)
                        {
                            dt = ds.Tables[0];
                        }
                        else
                        {
                            // The first non-empty table becomes the accumulator, and later tables
                            // are merged into it; Merge matches columns by name.
                            dt.Merge(ds.Tables[0]);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetUserDealerDetails", "ManagerIP - " + managerInfo.ManagerIP + ": " + ex.ToString());
                        continue;
                    }
                }
                if (dt != null && dt.Rows.Count > 0)
                {
                    LogWriter.WriteInfoLog("DataManager.cs", "UserDealerDetails Loading start.." + dt.Rows.Count);
                    Parallel.ForEach(dt.AsEnumerable(), new ParallelOptions { MaxDegreeOfParallelism = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["DegreeOfParallelism"]) }, dr =>
                    {
                        UserDealerInfoKey uDInfoKey = new UserDealerInfoKey();
                        uDInfoKey.UserId = dr["sUserId"].ToString().Trim();
                        uDInfoKey.GroupId = dr["sGroupId"] != DBNull.Value ? dr["sGroupId"].ToString().Trim() : null;
                        uDInfoKey.ManagerIP = dr["sManagerIP"].ToString().Trim();
                        // ManagerIP is part of the key, so the same user and group on two managers
                        // keep separate codes. For a key repeated within one load, the duplicate
                        // is logged and TryAdd keeps the row that arrived first, an order that
                        // Parallel.ForEach does not fix.
                        if (UserDealerDetails.ContainsKey(uDInfoKey))
                        {
                            LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetUserDealerDetails", "Duplicate User for UserId: " + uDInfoKey.UserId + " GroupId: " + uDInfoKey.GroupId + " ManagerIP: " + uDInfoKey.ManagerIP);
                            return;
                        }
                        UserDealerDetails.TryAdd(uDInfoKey, dr["sDealerCode"].ToString().Trim());
                    });
                }
                LogWriter.WriteInfoLog("DataManager.cs", "UserDealerDetails Loading ends");
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetUserDealerDetails", ex.ToString());
            }
            return UserDealerDetails;
        }



        public static DataTable GetOdinManagerMaster(bool bOnlyActive)
        {
            // Reads the manager settings table. When bOnlyActive is true, it keeps the rows with
            // sActive = 'Y' through the DefaultView, and ToTable returns a new table holding just
            // those rows. On failure it logs and returns null; callers that loop over the result
            // then throw into their own catch blocks.
            DataTable dtOdinManagers = null;
            try
            {
                dtOdinManagers = dbWebAdmin.ExecuteDataSet(CommandType.StoredProcedure, "stp_GetOdinManagerSettings").Tables[0];
                if (bOnlyActive)
                {
                    DataView dvManagerSettings = dtOdinManagers.DefaultView;
                    dvManagerSettings.RowFilter = "sActive = 'Y'";
                    dtOdinManagers = dvManagerSettings.ToTable();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetOdinManagerMaster", ex.ToString());
            }
            return dtOdinManagers;
        }

        public static string[] GetMappedOdinManagerConnectionStrings()
        {
            // Returns one connection string per distinct database among the mapped managers,
            // comparing DatabaseIP and DatabaseName joined by '_'. When two managers share a
            // database, only the first one's string is kept.
            List<string> lstConnectionString = new List<string>();

            try
            {

                List<string> lstServerDatabaseName = new List<string>();
                foreach (Manager managerInfo in BaseMessageCategory.MappedManagerLists.Values)
                {
                    string strServerDatabaseName = managerInfo.DatabaseIP + "_" + managerInfo.DatabaseName;
                    if (!lstServerDatabaseName.Contains(strServerDatabaseName))
                    {
                        lstConnectionString.Add(managerInfo.ConnectionString);
                        lstServerDatabaseName.Add(strServerDatabaseName);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetMappedOdinManagerConnectionStrings", ex.ToString());
            }
        return lstConnectionString.ToArray();
        }

        public static string[] GetOdinManagerConnectionStrings()
        {
            // Applies the same de-duplication to all active managers, read fresh from the database
            // rather than from the mapped list. Here the host and database name are joined with no
            // separator, and the password is decrypted while the string is built.
            List<string> lstConnectionString = new List<string>();
            try
            {
                DataTable dtOdinManagers = GetOdinManagerMaster(true);
                List<string> lstServerDatabaseName = new List<string>();
                foreach (DataRow dr in dtOdinManagers.Rows)
                {
                    string strDBIP = dr["sDBIP"].ToString().Trim();
                    string strDatabaseName = dr["sDBName"].ToString().Trim();
                    string strServerDatabaseName = strDBIP + strDatabaseName;
                    if (!lstServerDatabaseName.Contains(strServerDatabaseName))
                    {
                        lstConnectionString.Add("Server=" + strDBIP + "; DATABASE=" + strDatabaseName + "; UID=" + dr["sDBLoginId"].ToString().Trim() + "; PWD=" + CommonMethods.DecryptPassword(dr["sDBPassword"].ToString().Trim()) + ";");
                        lstServerDatabaseName.Add(strServerDatabaseName);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetOdinManagerConnectionStrings", ex.ToString());
            }
            return lstConnectionString.ToArray();
        }
        #endregion

        #region Channel TemplateFormat

        public static ChannelTemplateInfo GetChannelDefaultTemplate(int iChannelId, string strmsgCatCode, string strUserGroup)
        {
            ChannelTemplateInfo objInfo = new ChannelTemplateInfo();
            try
            {
                // When XPLAZA_STATUS is false, the user group is replaced by an empty string, so
                // the lookup ignores the caller's group.
                if (!GenericConfigManager.XPLAZA_STATUS)
                {
                    strUserGroup = string.Empty;
                }
                DataSet objDataSet = dbWebAdmin.ExecuteDataSet("stp_MUGetTemplateByMsgCatChannel", strmsgCatCode, iChannelId,strUserGroup);

                // Only the first row is used. With no row, or after an error, the caller gets a
                // ChannelTemplateInfo with its fields at their defaults, not null.
                if (objDataSet.Tables[0].Rows.Count > 0)
                {
                    // sMessageFormat is cast straight to bytes, while the other two fields go
                    // through Convert. A DBNull sender becomes an empty string; a DBNull template
                    // id throws, and the error is logged with the earlier fields already set.
                    objInfo.TemplateFormat = (byte[])objDataSet.Tables[0].Rows[0]["sMessageFormat"];
                    objInfo.SenderEmail = Convert.ToString(objDataSet.Tables[0].Rows[0]["sSenderEmail"]);
                    objInfo.TemplateId = Convert.ToInt32(objDataSet.Tables[0].Rows[0]["nChannelTemplateId"]);
                }
            }

            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetChannelDefaultTemplate", ex.ToString());
            }

            return objInfo;
        }


        public static DataSet GetEmailTemplates()
        {
            try
            {
                // Returns the procedure's whole DataSet, or null after logging when the call
                // fails.
                return dbWebAdmin.ExecuteDataSet(CommandType.StoredProcedure, "stp_MUGetAllEmailFormats");
            }

            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetEmailTemplates", ex.ToString());
            }
            return null;
        }


        public static byte[] GetChannelDefaultTemplate(int iChannelId)
        {
            byte[] bFormat = null;

            try
            {
                // Returns the first row's sMessageFormat for the channel, or null when no row
                // exists or the call fails. It logs under the same method name as the
                // three-argument overload above.
                DataSet objDataSet = dbWebAdmin.ExecuteDataSet("stp_MUGetChannelDefaultTemplate", iChannelId);

                if (objDataSet.Tables[0].Rows.Count > 0)
                {
                    bFormat = (byte[])objDataSet.Tables[0].Rows[0]["sMessageFormat"];
                }
            }

            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetChannelDefaultTemplate", ex.ToString());
            }

            return bFormat;
        }
        #endregion

        #region UserCategoryFunctionality
        public static void PrepareUserCategory()
        {
            try
            {
                DataSet ds = dbWebAdmin.ExecuteDataSet("stp_WAGetMappedUserDetails", "CHIEF", "");
                Dictionary<int, string> UserCategoryList = BaseMessageCategory.UserCategoryList;
                // The shared dictionary is cleared and refilled in place, so readers can see it
                // empty or half built. A repeated nCategoryId makes Add throw; the error is logged
                // and rethrown, and the list keeps the rows added so far.
                UserCategoryList.Clear();

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    UserCategoryList.Add(Convert.ToInt32(dr["nCategoryId"]), dr["sCategoryName"].ToString());
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "PrepareUserCategory", ex.ToString());
                throw ex;
            }
        }
        #endregion

        #region Recommendation Message Formats
        public static void GetRecoMsgCatFormats()
        {
            // Unlike the category and status loaders, this method fills a fresh dictionary and
            // publishes it with a single assignment at the end. A failure, such as a repeated
            // (nMsgCatId, nRecoSubTypeId) pair making Add throw, therefore leaves the previous
            // dRecoMsgCatFormats untouched.
            Dictionary<Tuple<int, int>, string> RecoCatFormats = new Dictionary<Tuple<int, int>, string>();
            try
            {
                DataSet ds = dbWebAdmin.ExecuteDataSet(CommandType.StoredProcedure, "stp_GetRecoMsgCatFormats");
                RecoCatFormats.Clear();
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    RecoCatFormats.Add(Tuple.Create((Convert.ToInt32(dr["nMsgCatId"])), Convert.ToInt32(dr["nRecoSubTypeId"])), Convert.ToString(dr["sFormatterText"]));
                }
                BaseMessageCategory.dRecoMsgCatFormats = RecoCatFormats;
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetRecoMsgCatFormats", ex.ToString());
                throw ex;
            }
        }
        #endregion

        #region UserStatusFunctionality
        public static void PrepareUserStatus()
        {
            try
            {
                DataSet ds = dbWebAdmin.ExecuteDataSet("stp_WAGetAdminMasters", 0);
                Dictionary<int, string> UserStatusList = BaseMessageCategory.UserStatusList;
                UserStatusList.Clear();
                DataView dvstatus = ds.Tables[0].DefaultView;
                dvstatus.RowFilter = "nStatusId not in (2,8)";
                DataTable dtstatus = dvstatus.ToTable();

                // The list is rebuilt in place with an entry 0 'All' first, followed by every
                // status the filter above keeps. A status row with id 0 would collide with 'All'
                // and make Add throw, which is logged and rethrown.
                UserStatusList.Add(0, "All");
                foreach (DataRow dr in dtstatus.Rows)
                {

                    UserStatusList.Add(Convert.ToInt32(dr["nStatusId"]), dr["sStatusName"].ToString());

                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "PrepareUserStatus", ex.ToString());
                throw ex;
            }
        }
        #endregion

        #region GetUniqueId
        public static int GetUniqueId(string strModule, string strCounterName)
        {
            int iLogBookId = 0;

            try
            {
                // Returns the new id for the module and counter. On any failure, including a null
                // scalar whose ToString throws, it logs and returns 0.
                iLogBookId = Convert.ToInt32((dbWebAdmin.ExecuteScalar("stp_WAGetNewUniqueId", strModule, strCounterName)).ToString());
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetUniqueId", ex.ToString());
            }

            return iLogBookId;
        }
        #endregion

        #region UpdateStartTime
        public static void UpdateStartTimeInDB()
        {
            try
            {
                // ExecuteNonQuery returns the affected row count, and a count of 0 is logged as a
                // failed start-time update. The refresh time is read afterwards in either case,
                // for use by later incremental dealer-detail queries.
                if (dbWebAdmin.ExecuteNonQuery("stp_MUeBuzzStartUp", GenericConfigManager.EBUZZ_INSTANTS_NAME) == 0)
                {
                    LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "UpdateStartTimeInDB", "Failed update ebuzz start time");
                }
                GetLastRefreshTimeInDB();
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "UpdateStartTimeInDB", ex.ToString());
            }
        }
        #endregion
		#region Reco Refresh Time

        public static void UpdateRefreshTimeInDB()
        {
            try
            {
                // Stores the time returned by the procedure as EBUZZ_LAST_REFRESH_TIME, which
                // GetUserDealerDetails passes on incremental loads. Convert.ToDateTime maps a null
                // scalar to DateTime.MinValue. A DBNull throws instead, and after logging the
                // previous value stays.
                GenericConfigManager.EBUZZ_LAST_REFRESH_TIME = Convert.ToDateTime(dbWebAdmin.ExecuteScalar("stp_MUUpdateRefreshTime",GenericConfigManager.EBUZZ_INSTANTS_NAME));
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "UpdateRefreshTimeInDB", ex.ToString());
            }
        }

        public static void GetLastRefreshTimeInDB()
        {
            try
            {
                // Reads the stored refresh time without changing it in the database. The same null
                // and DBNull outcomes apply as in UpdateRefreshTimeInDB.
                GenericConfigManager.EBUZZ_LAST_REFRESH_TIME = Convert.ToDateTime(dbWebAdmin.ExecuteScalar("stp_MUGetRefreshTime", GenericConfigManager.EBUZZ_INSTANTS_NAME));
            }
            catch(Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetLastRefreshTimeInDB", ex.ToString());
            }
        }
        #endregion

		#region ODIN CATEGORY MAPPING
        //This function updates the ODIN category mapping from the Database.
        public static void GetOdinCategoryMappingFromDB()
        {
            try
            {
                // Loads nODINCategory to nMappedCategory pairs in parallel with TryAdd. An
                // existing category keeps its earlier mapping on reload, and if the result repeats
                // a category, thread timing decides which row wins. An empty or non-numeric value
                // makes Convert.ToInt32 throw, which stops the loop with an AggregateException
                // that is logged.
                DataSet ds = dbWebAdmin.ExecuteDataSet(CommandType.StoredProcedure, "stp_MUGetOdinCategoryMapping");
                Parallel.ForEach(ds.Tables[0].AsEnumerable(), dr =>
                {
                    BaseMessageCategory.OdinCatMapping.TryAdd(Convert.ToInt32(dr["nODINCategory"].ToString()), Convert.ToInt32(dr["nMappedCategory"].ToString()));
                });
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("DataManager.cs", "DataManager", "GetOdinCategoryMappingFromDB", ex.ToString());
            }
        }
        #endregion
    }
}
