/*
 * Static helpers shared across the module. They decrypt a Base64 configuration password, read one
 * value out of a key>value^key>value parameter string, and turn dates into whole seconds since the
 * start of 1980. GetFilteredChannelMaster reads licence and feature switches from
 * GenericConfigManager and removes unlicensed channel names from a channel table. It reports each
 * removal through the SendScreenMessage event and stores the push-notification licence in
 * bisPushNotificationLicenseOn for later readers. Compression goes through FTCrypto in the
 * configured mode, and GetMaxMessageLength reads an app setting with a fixed fallback.
 */
using System;
using System.Security.Cryptography;
using System.Configuration;
using System.IO;
using System.Drawing;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using FT.AppUtils.Logger;
using FT.Crypto;
using System.IO.Compression;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
namespace eBuzz.Common
{
    /// <summary>
    /// This class contains all the methods which are not limited to a 
    /// particular entity and are required by the entire eBuzz Module.
    /// </summary>
    public class CommonMethods
    {
        /// <summary>
        /// This method decodes a string which is base64 encoded and 
        /// also encrypted.
        /// 
        /// An example usage is the Password entry in the Configuration 
        /// file which is encrypted and when we need to decrypt we use
        /// this method.
        /// </summary>
        /// <param name="sDatatoDecrypt"></param>
        /// <returns></returns>
        public static string DecryptPassword(string sDatatoDecrypt)
        {
            byte[] bytKey = { 0, 0, 0, 0, 0, 0, 0, 0 };
            byte[] bytIV = { 0, 0, 0, 0, 0, 0, 0, 0 };

            //A 64 bit key and IV is required for this provider.

            //Create a DES (CBC, PKCS7) decryptor; DESCryptoServiceProvider refuses this key as weak
            IBufferedCipher ictransform = CipherUtilities.GetCipher("DES/CBC/PKCS7Padding");
            // Passing false puts the cipher in decrypt mode. CBC chains each block from the IV
            // onward, and DoFinal checks and strips the PKCS7 padding.
            ictransform.Init(false, new ParametersWithIV(new KeyParameter(bytKey), bytIV));

            //Convert the data to decrypt into array of bytes
            byte[] inputEquivalent = Convert.FromBase64String(sDatatoDecrypt);

            // The whole Base64-decoded input goes through one DoFinal call, and the plaintext
            // bytes are read as UTF-8. Text that is not valid Base64 throws FormatException above,
            // and bad padding makes DoFinal throw.
            return System.Text.Encoding.UTF8.GetString(ictransform.DoFinal(inputEquivalent));
        }

        /// <summary>
        /// Parses a gateway param string and returns the value for a particular key
        /// </summary>
        /// <param name="strGatewayParam"></param>
        /// <param name="strKeyName"></param>
        /// <returns></returns>
        public static string GetGatewayParamValue(string strGatewayParam, string strKeyName)
        {

            //Input is of the form key>value^key>value
            string strValue = string.Empty;
            try
            {
                // Appending > makes the match cover the whole key plus its separator, so key
                // "Mode" does not match "ModeX>1".
                strKeyName = strKeyName + ">";

                // A key counts only at the start or after ^, so "QueuePath" does not match "MyQueuePath".
                int nPos = ("^" + strGatewayParam).IndexOf("^" + strKeyName);
                // Prefixing ^ shifts every index by one, so nPos lands exactly on the key's first
                // character in the unprefixed string. For example, "A>1^B>2" with key B searches
                // "^A>1^B>2" for "^B>" and finds 4. B also sits at 4 in the original, and
                // Substring(4 + 2) gives "2". A missing key or a null parameter string leaves the
                // result empty.
                if (nPos != -1)
                {
                    strValue = strGatewayParam.Substring(nPos + strKeyName.Length);

                    //value ends at either ^ or the end of the string
                    int nPos2 = strValue.IndexOf("^");

                    // With no further ^ the value runs to the end of the string. A key with
                    // nothing after > yields an empty string, the same result as a missing key.
                    if (nPos2 != -1)
                        strValue = strValue.Substring(0, nPos2);
                }

            }
            catch (Exception exp)
            {
                throw exp;
            }
            return strValue;
        }

        /// <summary>
        /// Calculated the Date offset from 01-01-1980 in seconds for an
        /// input data string.
        /// </summary>
        /// <param name="sTime"></param>
        /// <returns></returns>
        public static int GetDateOffsetSeconds(string sTime)
        {
            try
            {
                DateTime oDateTime = new DateTime(1980, 1, 1);

                // Convert.ToDateTime parses with the current culture and throws FormatException on
                // text it cannot read. A null string becomes DateTime.MinValue, whose offset lies
                // outside Int32 range, so the conversion below throws.
                TimeSpan oTS = Convert.ToDateTime(sTime) - oDateTime;

                // TotalSeconds is rounded to the nearest whole second (ties to even).
                // Convert.ToInt32 throws OverflowException beyond Int32, about 68 years either
                // side of the base. One day after the base gives 86400, and earlier times give
                // negative values.
                return Convert.ToInt32(oTS.TotalSeconds);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Calculated the Date offset from 01-01-1980 in seconds for an
        /// input data string in DateTime Format.
        /// </summary>
        /// <param name="dtTime"></param>
        /// <returns></returns>
        public static int GetDateOffsetSeconds(DateTime dtTime)
        {
            try
            {
                DateTime oDateTime = new DateTime(1980, 1, 1);

                // DateTime subtraction ignores Kind, so local and UTC values are treated alike.
                // The same rounding and overflow rules as the string overload apply.
                TimeSpan oTS = dtTime - oDateTime;

                return Convert.ToInt32(oTS.TotalSeconds);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Gets the senders for messages configured.
        /// </summary>
        /// <returns>Collection of senders
        /// </returns>
        public static List<string> GetRecoSenderList()
        {
            List<string> lstSenderEmail = new List<string>();

            // The setting is split on commas without trimming, so each entry must match exactly,
            // spaces included.
            string[] sChannels = GenericConfigManager.EBUZZ_ALLOWED_CHANNEL.Split(',');

            foreach (string sChannel in sChannels)
            {
                // The four built-in channel names are skipped. Every other listed channel with an
                // entry in dAllRecoSenders adds its sender in the setting's order, and a channel
                // listed twice adds its sender twice.
                if (sChannel != "SMS" && sChannel != "EMAIL" && sChannel != "ONLINE" && sChannel != "BROADCAST")
                {
                    if (GenericConfigManager.dAllRecoSenders.ContainsKey(sChannel))
                    {
                        lstSenderEmail.Add(GenericConfigManager.dAllRecoSenders[sChannel]);
                    }
                }
            }

            return lstSenderEmail;
        }

        /// <summary>
        /// This method uses the app.config setting registered for allowed channels in eBuzz and returns the filtered dataTable.
        /// </summary>
        public static DataTable GetFilteredChannelMaster(DataTable dtChannelMaster)
        {
            List<string> lstChannelNames = new List<string>();
            StringBuilder strChannelNames = new StringBuilder();

            // Collects each distinct sChannelName once. A DBNull column yields an empty name.
            foreach (DataRow dr in dtChannelMaster.Rows)
            {
                if (!lstChannelNames.Contains(dr["sChannelName"].ToString()))
                {
                    lstChannelNames.Add(dr["sChannelName"].ToString());
                }

            }
            List<String> lstAllowedChannel = new List<string>();
            // A blank setting leaves the allowed list empty, so every licensed channel found in
            // the table is removed below.
            if (GenericConfigManager.EBUZZ_ALLOWED_CHANNEL.Trim().Length > 0)
            {
                string[] splitChannel = GenericConfigManager.EBUZZ_ALLOWED_CHANNEL.Split(',');
                foreach (string str in splitChannel)
                {
                    lstAllowedChannel.Add(str);
                }
            }

            bool blnSMS = lstAllowedChannel.Contains("SMS");
            bool blnEmail = lstAllowedChannel.Contains("EMAIL");
            bool blnOnline = lstAllowedChannel.Contains("ONLINE");
            bool blnBroadcast = lstAllowedChannel.Contains("BROADCAST");
            bool blnPushNotification = lstAllowedChannel.Contains("NOTIFICATION");
            // Side effect: this overwrites the process-wide push-notification licence flag on
            // every call.
            bisPushNotificationLicenseOn = blnPushNotification;

            // Each licensed channel missing from the allowed list is removed and reported in red.
            // A name that is not in the table is not reported.
            if (!blnSMS && lstChannelNames.Contains("SMS"))
            {
                lstChannelNames.Remove("SMS");
                SendScreenMessage?.Invoke(new ScreenMessageEventArgs("Channel: SMS failed to loaded. License does not exists for this channel.", Color.Red));
            }

            if (!blnEmail && lstChannelNames.Contains("EMAIL"))
            {
                lstChannelNames.Remove("EMAIL");
                SendScreenMessage?.Invoke(new ScreenMessageEventArgs("Channel: EMAIL failed to loaded. License does not exists for this channel.", Color.Red));
            }

            if (!blnOnline && lstChannelNames.Contains("ONLINE"))
            {
                lstChannelNames.Remove("ONLINE");
                SendScreenMessage?.Invoke(new ScreenMessageEventArgs("Channel: ONLINE failed to loaded. License does not exists for this channel.", Color.Red));
            }

            if (!blnBroadcast && lstChannelNames.Contains("BROADCAST"))
            {
                lstChannelNames.Remove("BROADCAST");
                SendScreenMessage?.Invoke(new ScreenMessageEventArgs("Channel: BROADCAST failed to loaded. License does not exists for this channel.", Color.Red));
            }

            if (!blnPushNotification && lstChannelNames.Contains("NOTIFICATION"))
            {
                lstChannelNames.Remove("NOTIFICATION");
                SendScreenMessage?.Invoke(new ScreenMessageEventArgs("Channel: NOTIFICATION failed to loaded. License does not exists for this channel.", Color.Red));
            }

            // Feature channels are removed only when their switch is exactly "OFF". Any other
            // value, including a different letter case, keeps them.
            if (GenericConfigManager.EBUZZ_ORDERTRADE_REALTIME_STATUS == "OFF")
            {
                if (lstChannelNames.Contains("DBORDREAL"))
                {
                    lstChannelNames.Remove("DBORDREAL");
                    SendScreenMessage?.Invoke(new ScreenMessageEventArgs("Channel: DBORDREAL failed to loaded. License does not exists for this feature.", Color.Red));
                }
                if (lstChannelNames.Contains("DBTRAREAL"))
                {
                    lstChannelNames.Remove("DBTRAREAL");
                    SendScreenMessage?.Invoke(new ScreenMessageEventArgs("Channel: DBTRAREAL failed to loaded. License does not exists for this feature.", Color.Red));
                }
                if (lstChannelNames.Contains("DBSQOFFTRAREAL"))
                {
                    lstChannelNames.Remove("DBSQOFFTRAREAL");
                    SendScreenMessage?.Invoke(new ScreenMessageEventArgs("Channel: DBSQOFFTRAREAL failed to loaded. License does not exists for this feature.", Color.Red));
                }
            }
            if (GenericConfigManager.EBUZZ_CONSOLIDATED_TRADEEOD_STATUS == "OFF")
            {
                if (lstChannelNames.Contains("DBTRAEOD"))
                {
                    lstChannelNames.Remove("DBTRAEOD");
                    SendScreenMessage?.Invoke(new ScreenMessageEventArgs("Channel: DBTRAEOD failed to loaded. License does not exists for this feature.", Color.Red));
                }
                if (lstChannelNames.Contains("DBSQOFFTRAEOD"))
                {
                    lstChannelNames.Remove("DBSQOFFTRAEOD");
                    SendScreenMessage?.Invoke(new ScreenMessageEventArgs("Channel: DBSQOFFTRAEOD failed to loaded. License does not exists for this feature.", Color.Red));
                }
            }
            if (GenericConfigManager.EBUZZ_MTM_LOSS_REALTIME_STATUS == "OFF")
            {
                if (lstChannelNames.Contains("DBMTMREAL"))
                {
                    lstChannelNames.Remove("DBMTMREAL");
                    SendScreenMessage?.Invoke(new ScreenMessageEventArgs("Channel: DBMTMREAL failed to loaded. License does not exists for this feature.", Color.Red));
                }
            }
            if (GenericConfigManager.EBUZZ_MESSAGE_SCHEDULER_STATUS == "OFF")
            {
                if (lstChannelNames.Contains("DBSCHEDULER"))
                {
                    lstChannelNames.Remove("DBSCHEDULER");
                    SendScreenMessage?.Invoke(new ScreenMessageEventArgs("Channel: DBSCHEDULER failed to loaded. License does not exists for this feature.", Color.Red));
                }
            }

            if (GenericConfigManager.EBUZZ_DEALER_TRADEMSGS_ALLOWED == "OFF")
            {
                if (lstChannelNames.Contains("DBDEALERTRD"))
                {
                    lstChannelNames.Remove("DBDEALERTRD");
                    SendScreenMessage?.Invoke(new ScreenMessageEventArgs("Channel: DBDEALERTRD failed to loaded. License does not exists for this feature.", Color.Red));
                }
            }


            foreach (string str in lstChannelNames)
            {
                // Each name becomes a RowFilter string literal with embedded quotes doubled, so
                // A'B becomes 'A''B'.
                strChannelNames.Append("'" + str.Replace("'", "''") + "'");
                strChannelNames.Append(",");
            }
            // Drops the trailing comma, leaving 'SMS','EMAIL' instead of 'SMS','EMAIL',.
            if (strChannelNames.ToString().EndsWith(","))
                strChannelNames.Remove(strChannelNames.Length - 1, 1);

            var Channels = strChannelNames.ToString();
            if (Channels.Trim().Length > 0)
            {
                // Example: rows SMS, EMAIL and DBTRAEOD, with only SMS allowed and the trade-EOD
                // switch OFF, give the filter sChannelName in ('SMS'). The filter stays set on the
                // passed table's DefaultView, and ToTable returns a new table holding only the
                // matching rows.
                DataView dv = dtChannelMaster.DefaultView;
                dv.RowFilter = "sChannelName in (" + Channels + ")";
                dtChannelMaster = dv.ToTable();
            }

            return dtChannelMaster;

        }
        /// <summary>
        /// False until GetFilteredChannelMaster runs, and overwritten on each of its calls.
        /// </summary>
        public static bool bisPushNotificationLicenseOn = false;

        public delegate void ScreenMessageHandler(ScreenMessageEventArgs data);
        /// <summary>
        /// Raised with ?. so a call with no subscribers sends nothing and does not throw.
        /// </summary>
        public static event ScreenMessageHandler SendScreenMessage;

        /// <summary>
        /// This method returns true if the Input string is numeric.
        /// </summary>
        /// <param name="sData"></param>
        /// <returns></returns>
        public static bool IsNumeric(string sData)
        {
            // The * allows zero digits, so an empty string counts as numeric. Only ASCII 0-9 pass,
            // so signs, decimal points and spaces fail, and a null argument makes Match throw.
            Regex oRegEx = new Regex("^[0-9]*$");
            return oRegEx.Match(sData).Success;
        }

        /// <summary>
        /// This method returns true if the Input string is alphanumeric.
        /// </summary>
        /// <param name="sData"></param>
        /// <returns></returns>
        public static bool IsAlphaNumeric(string sData)
        {
            // Same rules as IsNumeric with ASCII letters added: an empty string passes, while
            // accented letters and spaces fail.
            Regex oRegEx = new Regex("^[a-zA-Z0-9]*$");
            return oRegEx.Match(sData).Success;
        }

        public static byte[] Compress(string str)
        {
            try
            {
                // A new FTCrypto is built on every call with the configured mode. Failures are
                // logged and rethrown with their stack trace intact.
                FTCrypto oFtCrypto = new FTCrypto(GenericConfigManager.USER_CONTACT_ENCRYPTION_MODE);
                return oFtCrypto.Compress(str);
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("CommonMethods.cs", "CommonMethods", "Compress", ex.ToString());
                throw;
            }
        }

        public static string UnCompress(byte[] data)
        {
            try
            {
                FTCrypto oFtCrypto = new FTCrypto(GenericConfigManager.USER_CONTACT_ENCRYPTION_MODE);
                string sBackupStr = null;
                // Null input returns null without calling FTCrypto.
                if (data != null)
                {
                    sBackupStr = oFtCrypto.UnCompress(data);
                }

                return sBackupStr;
            }
            catch (Exception)
            {
                // Any failure returns an empty string without logging, so callers cannot tell a
                // failed decompression from empty content.
                return "";
            }

        }
        public static int GetMaxMessageLength()
        {
            // A present setting is parsed with Convert.ToInt32, which throws on non-numeric text.
            // An absent setting falls back to 7900.
            if (ConfigurationManager.AppSettings["MessageContentMaxLength"] != null)
                return Convert.ToInt32(ConfigurationManager.AppSettings["MessageContentMaxLength"]);
            else
                return 7900;

        }
    }
}
