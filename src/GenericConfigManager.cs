/*
 * Holds process-wide settings as public static fields, loaded at startup from the web-admin
 * database and the license feature list. PopulateConfigParamsFromDB runs two stored procedures
 * into a private name-to-value dictionary. It then reads that dictionary through
 * GetConfigParamValue, and the license list through GetConfigParamValueFromLicense, to assign each
 * field in turn. Until the load reaches a field's assignment, the field holds its initializer
 * value. A separate pair of methods reads and writes the auto-start flag through their own stored
 * procedures, without using the dictionary.
 */
using FT.Crypto;
using FT.NetNetLicenseBL;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;


namespace eBuzz.Common
{
    public class GenericConfigManager
    {
        /// <summary>
        /// Written by GetAutoStartValue, which maps the stored number to a bool; a failed read
        /// leaves the previous value, false at startup.
        /// </summary>
        public static bool START_EBUZZ = false;
        public static bool MULTI_INSTANTS = false;
        public static bool MASTER_MODE = false;
        public static int MSMQ_INBOUND_POLL_INTERVAL = 0;
        /// <summary>
        /// Stays null until a non-blank manager list is passed; entries are the raw comma-separated
        /// pieces with no trimming, so "A, B" yields "A" and " B".
        /// </summary>
        public static string[] ASSIGNED_MANAGERS = null;
        public static bool ONLINE_CHANNEL_BATCH = false;
        /// <summary>
        /// The default of 1 survives when the batch size setting is blank or missing; a non-numeric
        /// value throws during loading.
        /// </summary>
        public static int ONLINE_CHANNEL_BATCH_SIZE = 1;

        public static bool EBUZZ_TRADE_MTMSQUAREOFF_ALLOW = true;

        public static bool EBUZZ_ALERTS_CHECK_SUBSCRIPTION = true;
        public static bool EBUZZ_NESPER_ALERTS_CHECK_SUBSCRIPTION = true;

        /// <summary>
        /// Holds the output of CommonMethods.DecryptPassword applied to the stored setting, not the
        /// stored text itself.
        /// </summary>
        public static string EBUZZ_API_KEY = string.Empty;

        /// <summary>
        /// After loading, either a copy of EBUZZ_API_KEY or the license feature
        /// EBUZZ_API_ENCRYPTION_KEY, chosen by EBUZZ_LICENSESTATUS.
        /// </summary>
        public static string EBUZZ_API_THRID_PARTY_KEY = string.Empty;

        public static int EBUZZ_NO_OF_DEALERS = 1;

        /// <summary>
        /// Kept as raw text; no number parsing is done in this class.
        /// </summary>
        public static string EBUZZ_BulkMessageMaxBatchSize = string.Empty;

        public static string EBUZZ_BulkMessageUpdateInterval = string.Empty;

        public static string EBUZZ_OnlineChannelBatch = string.Empty;
        public static string EBUZZ_OnlineChannelBatchSize = string.Empty;

        public static string EBUZZ_TRADE_BUY_TEXT = string.Empty;
        public static string EBUZZ_TRADE_SELL_TEXT = string.Empty;

        public static bool STMP_LOGGING_ENABLED = false;
        public static bool DB_MESSAGE_LOGGING_ENABLED = false;

        /// <summary>
        /// The archive settings keep these defaults when their database values are blank or
        /// missing.
        /// </summary>
        public static int EBUZZ_ARCHIVE_DAYS = 1;
        public static int EBUZZ_ARCHIVE_TIMEOUT = 120;

        /// <summary>
        /// The three withdrawal settings keep these defaults only when the database value is blank
        /// or missing; any non-empty text replaces them verbatim.
        /// </summary>
        public static string PG_WITHDRAW_INITIATED = "ON";
        public static string PG_WITHDRAW_ACCEPTED = "OFF";
        public static string PG_WITHDRAW_CANCELLED = "OFF";

        //For Allowed Recommendations Source////////////////////////////////////////////////////////
        public static Dictionary<string, string> dAllRecoSenders = new Dictionary<string, string> { { "RECOMMENDATION-TA", "TECHADV" } };
        public static string RECO_ALLOWED_EXCHANGES = string.Empty;
        public static string EBUZZ_MANUALRECOMMENDATION = string.Empty;
        //For Allowed Recommendations Source////////////////////////////////////////////////////////
        public static List<string> AllowedRecoSenders = new List<string>();

        /*Allowed channel in license*/
        public static string EBUZZ_ALLOWED_CHANNEL = string.Empty;
        //Realtime Order Trade Status
        public static string EBUZZ_ORDERTRADE_REALTIME_STATUS = string.Empty;
        //Consolidated Trade End of Day Status
        public static string EBUZZ_CONSOLIDATED_TRADEEOD_STATUS = string.Empty;
        // MTM Loss Realtime Status
        public static string EBUZZ_MTM_LOSS_REALTIME_STATUS = string.Empty;
        /// <summary>
        /// Copied from the caller; only the exact uppercase text "ON" makes the third-party key
        /// come from the license.
        /// </summary>
        public static string EBUZZ_LICENSESTATUS = string.Empty;
        // Custom Message Status
        public static string EBUZZ_ECIPHER_MESSAGES_STATUS = string.Empty;
        public static string EBUZZ_CIPHERGRID_MESSAGES_STATUS = string.Empty;
        public static string EBUZZ_GENERAL_MESSAGES_STATUS = string.Empty;
        // Trade Alert status
        public static string EBUZZ_TRADE_ALERTS_MESSAGES_STATUS = string.Empty;
        //Nesper Alert Status
        public static string EBUZZ_NESPER_ALERT_STATUS = string.Empty;
        //Message Scheduler Status
        public static string EBUZZ_MESSAGE_SCHEDULER_STATUS = string.Empty;
        //Dealer Trade Message Status
        public static string EBUZZ_DEALER_TRADEMSGS_ALLOWED = string.Empty;
        public static string EBUZZ_FUNDTRANSFER_STATUS = string.Empty;
        public static string EBUZZ_FUNDWITHDRAWAL_STATUS = string.Empty;

        //Instant Message auto update flag
        public static bool EBUZZ_AUTO_UPDATE_FLAG = false;
        /// <summary>
        /// Holds 15 until loading, after which it holds milliseconds: the configured minutes times
        /// 60000, so a setting of 15 becomes 900000.
        /// </summary>
        public static int EBUZZ_AUTO_UPDATE_INTERVAL = 15;
        public static string EBUZZ_INSTANTS_NAME = string.Empty;
        public static DateTime EBUZZ_LAST_REFRESH_TIME = new DateTime(1970, 1, 1);

        public static bool XPLAZA_STATUS = false;

        //Trade MTM Consider Mode
        public static bool CONSIDER_ENDTIME_MTM = false;

        //SquareOff in trade
        public static string EBUZZ_SQUAREOFFTYPE_IN_TRADE = string.Empty;

        public static string EBUZZ_SQTRADEEOD_INTERVAL = string.Empty;
        public static string EBUZZ_SQTRADEEOD_REAL = string.Empty;

        public static string EBUZZ_ONLINE_ODINCATWISE = string.Empty;

        public static string EBUZZ_PUSHNOTIFICATION_DEFAULT_TITLE = string.Empty;

        /// <summary>
        /// The "0" default is replaced on every load, with an empty string when the key is missing,
        /// because these HTTP settings have no blank check.
        /// </summary>
        public static string HTTP_SEND_MECHANISAM = "0";
        public static string HTTP_EMAIL_API_URL = string.Empty;
        public static string HTTP_API_AUTH_KEY = string.Empty;
        public static string HTTP_API_MEMBER  = string.Empty;
        public static string HTTP_SMS_API_URL = string.Empty;

        public static bool EBUZZ_UPDATEMESSAGE_LOGREQ = false;

        public static int EBUZZ_SMS_MAX_RECORD_COUNT = 0;

        /// <summary>
        /// Built by PopulateConfigParamsFromDB and replaced on each call; it is null before the
        /// first call, so GetConfigParamValue needs that call to have run.
        /// </summary>
        private static Dictionary<string, string> dApplicationConfig;

        /// <summary>
        /// Only the exact setting "0" selects RawData; any other value, including a missing one,
        /// selects Encrypted.
        /// </summary>
        public static FTCrypto.CryptoMode USER_CONTACT_ENCRYPTION_MODE;

        /// <summary>
        /// Assignments run in order inside one try, so the first parse or lookup failure logs and
        /// is rethrown, and the caller knows the settings are not all loaded.
        /// </summary>
        public static void PopulateConfigParamsFromDB(string WEBADMIN_CONN_STRING, string ManagerList, string MasterMode, string OnlineChannelBatchEnabled, string strOnlineChannelBatchSize, List<Feature> LicenseFeatureList, string strLicenseStatus, bool STMPLogEnabled, bool DBMessageLogEnabled, string InstantsName)
        {
            try
            {
                // These three come from the caller and are set before any database work, so they
                // hold even if the load fails later.
                EBUZZ_LICENSESTATUS = strLicenseStatus;
                STMP_LOGGING_ENABLED = STMPLogEnabled;
                DB_MESSAGE_LOGGING_ENABLED = DBMessageLogEnabled;

                //Get a list of application configs from the database and loop thrrough them and add them to the configuration variables
                Database database = DatabaseFactory.CreateDatabase(WEBADMIN_CONN_STRING, true);

                // Only the first table of the result is read; its rows must carry sParamName and
                // sParamValue columns.
                DataSet dsApplicationParams = database.ExecuteDataSet("stp_GetApplicationParams_eBuzz");
                dApplicationConfig = new Dictionary<string, string>();

                // Names are trimmed before storing, while values are stored as-is and trimmed on
                // read; a repeated name keeps the first row's value.
                foreach (DataRow dr in dsApplicationParams.Tables[0].Rows)
                {
                    if (!dApplicationConfig.ContainsKey(dr["sParamName"].ToString().Trim()))
                    {
                        dApplicationConfig.Add(dr["sParamName"].ToString().Trim(), dr["sParamValue"].ToString());
                    }
                }

                //get the message config params 
                DataSet dsMsgConfigParams = database.ExecuteDataSet("stp_GetMsgConfigParams");

                // Message config rows go into the same dictionary, so a name already present from
                // the application params keeps the application value.
                foreach (DataRow dr in dsMsgConfigParams.Tables[0].Rows)
                {
                    if (!dApplicationConfig.ContainsKey(dr["sParamName"].ToString().Trim()))
                    {
                        dApplicationConfig.Add(dr["sParamName"].ToString().Trim(), dr["sParamValue"].ToString());
                    }
                }

                // The ON checks are case-insensitive through ToUpper, and a missing key reads as
                // empty, so the flag becomes false.
                MULTI_INSTANTS = GetConfigParamValue("EBUZZ_MULTI_INSTANTS").ToUpper().Equals("ON") ? true : false;
                EBUZZ_TRADE_MTMSQUAREOFF_ALLOW = GetConfigParamValue("EBUZZ_SQUAREOFF_ALLOW_IN_TRADE").ToUpper().Equals("ON") ? true : false;
                EBUZZ_SQUAREOFFTYPE_IN_TRADE = GetConfigParamValue("EBUZZ_SQUAREOFFTYPE_IN_TRADE");
                EBUZZ_ALERTS_CHECK_SUBSCRIPTION = GetConfigParamValue("EBUZZ_ALERTS_CHECK_SUBSCRIPTION").ToUpper().Equals("ON") ? true : false;
                // A missing or blank value keeps the default; a non-numeric one makes
                // Convert.ToInt32 throw and ends the load here.
                if (GetConfigParamValue("EBUZZ_NO_OF_DEALERS").Length > 0)
                {
                    EBUZZ_NO_OF_DEALERS = Convert.ToInt32(GetConfigParamValue("EBUZZ_NO_OF_DEALERS"));
                }
                EBUZZ_NESPER_ALERTS_CHECK_SUBSCRIPTION = GetConfigParamValue("EBUZZ_NESPER_ALERTS_CHECK_SUBSCRIPTION").ToUpper().Equals("ON") ? true : false;
                // Unlike the flags around it, this comes from the caller's argument rather than
                // the database.
                MASTER_MODE = MasterMode.ToUpper().Equals("ON") ? true : false;
                // This line has no blank check, so a missing or empty interval makes
                // Convert.ToInt32 throw, and no setting after this line is loaded.
                MSMQ_INBOUND_POLL_INTERVAL = Convert.ToInt32(GetConfigParamValue("EBUZZ_MSMQ_INBOUND_POLL_INTERVAL"));
                // Decryption is applied to whatever text is stored, including the empty string
                // returned for a missing key.
                EBUZZ_API_KEY = CommonMethods.DecryptPassword(GetConfigParamValue("EBUZZ_API_KEY"));

                //Assigned Mangers List for the Instant, would be from license
                if (ManagerList.Trim().Length > 0)
                {
                    ASSIGNED_MANAGERS = ManagerList.Split(',');
                }

                //Set the batch config values
                EBUZZ_OnlineChannelBatch = GetConfigParamValue("EBUZZ_OnlineChannelBatch");
                // The raw text is kept in EBUZZ_OnlineChannelBatch and the bool is derived from
                // it, so both stay in step.
                ONLINE_CHANNEL_BATCH = EBUZZ_OnlineChannelBatch.ToUpper().Equals("ON") ? true : false;
                EBUZZ_OnlineChannelBatchSize = GetConfigParamValue("EBUZZ_OnlineChannelBatchSize");
                if (EBUZZ_OnlineChannelBatchSize.Length > 0)
                {
                    ONLINE_CHANNEL_BATCH_SIZE = Convert.ToInt32(EBUZZ_OnlineChannelBatchSize);
                }

                //Instants Archive Value
                if (GetConfigParamValue("EBUZZ_ARCHIVE_DAYS").Length > 0)
                {
                    EBUZZ_ARCHIVE_DAYS = Convert.ToInt32(GetConfigParamValue("EBUZZ_ARCHIVE_DAYS"));
                }

                if (GetConfigParamValue("EBUZZ_ARCHIVE_TIMEOUT").Length > 0)
                {
                    EBUZZ_ARCHIVE_TIMEOUT = Convert.ToInt32(GetConfigParamValue("EBUZZ_ARCHIVE_TIMEOUT"));
                }

                if (GetConfigParamValue("PG_WITHDRAW_INITIATED").Length > 0)
                {
                    PG_WITHDRAW_INITIATED = GetConfigParamValue("PG_WITHDRAW_INITIATED");
                }
                if (GetConfigParamValue("PG_WITHDRAW_ACCEPTED").Length > 0)
                {
                    PG_WITHDRAW_ACCEPTED = GetConfigParamValue("PG_WITHDRAW_ACCEPTED");
                }
                if (GetConfigParamValue("PG_WITHDRAW_CANCELLED").Length > 0)
                {
                    PG_WITHDRAW_CANCELLED = GetConfigParamValue("PG_WITHDRAW_CANCELLED");
                }

                // License lookups return an empty string for a missing feature or a null list, and
                // pass FeatureValue through unchanged when found.
                EBUZZ_ALLOWED_CHANNEL = GetConfigParamValueFromLicense("EBUZZ_ALLOWED_CHANNEL", LicenseFeatureList);
                EBUZZ_ORDERTRADE_REALTIME_STATUS = GetConfigParamValueFromLicense("EBUZZ_ORDERTRADE_REALTIME_STATUS", LicenseFeatureList);
                EBUZZ_CONSOLIDATED_TRADEEOD_STATUS = GetConfigParamValueFromLicense("EBUZZ_CONSOLIDATED_TRADEEOD_STATUS", LicenseFeatureList);
                EBUZZ_MTM_LOSS_REALTIME_STATUS = GetConfigParamValueFromLicense("EBUZZ_MTM_LOSS_REALTIME_STATUS", LicenseFeatureList);
                // Some license keys differ from the field names; the lookup matches the key string
                // given here exactly.
                EBUZZ_ECIPHER_MESSAGES_STATUS = GetConfigParamValueFromLicense("WEBAMIN_ECIPHER_STATUS", LicenseFeatureList);
                EBUZZ_CIPHERGRID_MESSAGES_STATUS = GetConfigParamValueFromLicense("WEBAMIN_CIPHERGRID_STATUS", LicenseFeatureList);
                EBUZZ_GENERAL_MESSAGES_STATUS = GetConfigParamValueFromLicense("EBUZZ_CUSTOM_MESSAGES_STATUS", LicenseFeatureList);
                EBUZZ_TRADE_ALERTS_MESSAGES_STATUS = GetConfigParamValueFromLicense("CONST_ALERT_ALLOWED", LicenseFeatureList);
                EBUZZ_NESPER_ALERT_STATUS = GetConfigParamValueFromLicense("EBUZZ_NESPER_ALERT_STATUS", LicenseFeatureList);
                EBUZZ_MESSAGE_SCHEDULER_STATUS = GetConfigParamValueFromLicense("EBUZZ_MESSAGE_SCHEDULER", LicenseFeatureList);
                EBUZZ_DEALER_TRADEMSGS_ALLOWED = GetConfigParamValueFromLicense("EBUZZ_DEALER_TRADEMSGS_ALLOWED", LicenseFeatureList);
                EBUZZ_FUNDTRANSFER_STATUS = GetConfigParamValueFromLicense("EBUZZ_FUNDTRANSFER", LicenseFeatureList);
                EBUZZ_FUNDWITHDRAWAL_STATUS = GetConfigParamValueFromLicense("EBUZZ_FUNDWITHDRAWAL", LicenseFeatureList);


                EBUZZ_BulkMessageMaxBatchSize = GetConfigParamValue("EBUZZ_BulkMessageMaxBatchSize");
                EBUZZ_BulkMessageUpdateInterval = GetConfigParamValue("EBUZZ_BulkMessageUpdateInterval");

                EBUZZ_TRADE_BUY_TEXT = GetConfigParamValue("EBUZZ_TRADE_BUY_TEXT");
                EBUZZ_TRADE_SELL_TEXT = GetConfigParamValue("EBUZZ_TRADE_SELL_TEXT");

                // The comparison is case-sensitive, so "on" or " ON" counts as off and the
                // decrypted API key is reused.
                if (EBUZZ_LICENSESTATUS != "ON")
                {
                    EBUZZ_API_THRID_PARTY_KEY = EBUZZ_API_KEY;
                }
                else
                {
                    EBUZZ_API_THRID_PARTY_KEY = GetConfigParamValueFromLicense("EBUZZ_API_ENCRYPTION_KEY", LicenseFeatureList);
                }

                USER_CONTACT_ENCRYPTION_MODE = GetConfigParamValue("USER_CONTACT_ENCRYPTION_MODE") == "0" ? FTCrypto.CryptoMode.RawData : FTCrypto.CryptoMode.Encrypted;

                //Instant Name
                EBUZZ_INSTANTS_NAME = InstantsName;
                EBUZZ_AUTO_UPDATE_FLAG = GetConfigParamValue("EBUZZ_AUTO_UPDATE_FLAG").ToUpper().Equals("ON") ? true : false;
                // This parse has the same missing blank check as the poll interval; minutes then
                // become milliseconds, e.g. 5 gives 5 × 60 × 1000 = 300000.
                EBUZZ_AUTO_UPDATE_INTERVAL = Convert.ToInt32(GetConfigParamValue("EBUZZ_AUTO_UPDATE_INTERVAL"));
                EBUZZ_AUTO_UPDATE_INTERVAL = EBUZZ_AUTO_UPDATE_INTERVAL * 60 * 1000;

                XPLAZA_STATUS = GetConfigParamValue("CONST_VAL_EXCHANGEPLAZA").ToUpper().Equals("ON") ? true : false;

                //Trade MTM Consider Mode
                CONSIDER_ENDTIME_MTM = GetConfigParamValue("CONSIDER_ENDTIME_FOR_MTM").ToUpper().Equals("ON") ? true : false;

                // This call runs for its effect only, and its result is ignored. A failure here
                // reaches the catch after every setting above it is assigned but before those
                // below.
                database.ExecuteScalar("stp_ProcessISSP16BFlag");

                //For Recommendations Configurable License Changes
                EBUZZ_MANUALRECOMMENDATION = GetConfigParamValueFromLicense("EBUZZ_MANUALRECOMMENDATION", LicenseFeatureList);
                RECO_ALLOWED_EXCHANGES = GetConfigParamValueFromLicense("RECO_ALLOWED_EXCHANGES", LicenseFeatureList);
                // A found feature can carry a null FeatureValue; this line turns null into an
                // empty string, which the other license-backed fields do not get.
                RECO_ALLOWED_EXCHANGES = string.IsNullOrEmpty(RECO_ALLOWED_EXCHANGES) ? "" : RECO_ALLOWED_EXCHANGES;

                EBUZZ_SQTRADEEOD_INTERVAL = GetConfigParamValue("EBUZZ_SQTRADEEOD_INTERVAL");
                EBUZZ_SQTRADEEOD_REAL = GetConfigParamValue("EBUZZ_SQTRADEEOD_REAL");
                EBUZZ_ONLINE_ODINCATWISE = GetConfigParamValue("EBUZZ_ONLINE_ODINCATWISE");
                // The default push notification title is read from the WAVE_PRODUCT_NAME setting.
                EBUZZ_PUSHNOTIFICATION_DEFAULT_TITLE = GetConfigParamValue("WAVE_PRODUCT_NAME");
                EBUZZ_UPDATEMESSAGE_LOGREQ = GetConfigParamValue("EBUZZ_UPDATEMESSAGE_LOGREQ").ToUpper().Equals("ON") ? true : false;
               
                if (GetConfigParamValue("EBUZZ_SMS_MAX_RECORD_COUNT").Length > 0)
                {
                    EBUZZ_SMS_MAX_RECORD_COUNT = Convert.ToInt32(GetConfigParamValue("EBUZZ_SMS_MAX_RECORD_COUNT"));
                }

                HTTP_SEND_MECHANISAM = GetConfigParamValue("HTTP_SEND_MECHANISAM");
                HTTP_EMAIL_API_URL = GetConfigParamValue("HTTP_EMAIL_API_URL");
                HTTP_API_AUTH_KEY = GetConfigParamValue("HTTP_API_AUTH_KEY");
                HTTP_API_MEMBER = GetConfigParamValue("HTTP_API_MEMBER");
                HTTP_SMS_API_URL = GetConfigParamValue("HTTP_SMS_API_URL");
            }
            catch(Exception ex)
            {
                LogWriter.WriteErrorLog("GenericConfigManager.cs", "GenericConfigManager", "PopulateConfigParamsFromDB", ex.ToString());
                // The bare throw keeps the original stack trace, and the caller sees that loading
                // stopped partway.
                throw;
            }
        }

        /// <summary>
        /// Returns the trimmed value for a key, or an empty string plus an error log entry when
        /// absent, so a blank value and a missing key look the same to the caller.
        /// </summary>
        static string GetConfigParamValue(string strKeyName)
        {
            string strConfigValue = string.Empty;

            if (dApplicationConfig.ContainsKey(strKeyName.Trim()))
            {
                strConfigValue = dApplicationConfig[strKeyName].Trim();
            }
            else
            {
                LogWriter.WriteErrorLog("GenericConfigManager.cs", "GenericConfigManager", "GetConfigParamValue", strKeyName + " does not exist");
            }

            return strConfigValue;

        }

        /// <summary>
        /// Picks the first feature whose MappedConfigKey equals the key, using case-sensitive
        /// ordinal string equality; a null list or no match gives an empty string, while a match
        /// may return null.
        /// </summary>
        public static string GetConfigParamValueFromLicense(string strKeyName, List<Feature> lstLicenseFeatureList)
        {
            string strConfigValue = string.Empty;
            if (lstLicenseFeatureList != null)
            {
                Feature objFoundFeature = lstLicenseFeatureList.Find(objFeature => objFeature.MappedConfigKey == strKeyName);
                if (objFoundFeature != null)
                {
                    strConfigValue = objFoundFeature.FeatureValue;
                }
            }
            return strConfigValue;
        }

        /// <summary>
        /// Reads the auto-start flag into START_EBUZZ; errors are logged and swallowed, so the
        /// field keeps its previous value and the caller is not told.
        /// </summary>
        public static void GetAutoStartValue(string WEBADMIN_CONN_STRING)
        {
            try
            {
                Database database = DatabaseFactory.CreateDatabase(WEBADMIN_CONN_STRING, true);
                DataSet dsAutoStartValue = database.ExecuteDataSet("stp_MUGetEbuzzAutoStartValue");
                // Only the first row is read. The value goes through int to bool, so "0" gives
                // false and "1" or "2" give true; an empty result or non-numeric text throws into
                // the catch.
                START_EBUZZ = Convert.ToBoolean(Convert.ToInt32(dsAutoStartValue.Tables[0].Rows[0]["sParamValue"]));
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("GenericConfigManager.cs", "GenericConfigManager", "GetAutoStartValue", ex.ToString());
            }

        }

        /// <summary>
        /// Errors are logged and rethrown, so callers know when the value was not saved.
        /// </summary>
        public static void SetAutoStartValue(string WEBADMIN_CONN_STRING, string sValue)
        {
            try
            {
                Database database = DatabaseFactory.CreateDatabase(WEBADMIN_CONN_STRING, true);
                // sValue is passed as the procedure's single positional parameter; the returned
                // data set is discarded.
                database.ExecuteDataSet("stp_MUSetEbuzzAutoStartValue", new object[] { sValue });
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("GenericConfigManager.cs", "GenericConfigManager", "SetAutoStartValue", ex.ToString());
                throw;
            }

        }


    }
}
