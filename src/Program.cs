/*
 * Runs the back end from the console. Main hooks the screen-message events to ShowScreenMessage,
 * calls Start, then reads commands until "stop" or the end of input, and finally calls Stop and
 * exits the process. Start runs LoadSettings before LoadData because LoadSettings initializes
 * DataManager and the config values that the loads use. It then creates the channel instances,
 * initializes the event processor and starts the channels. When auto update is on, a timer
 * periodically runs UpdateData on thread-pool threads, so screen output is serialized by a lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Threading;
using eBuzz.BaseClassesNStructs;
using eBuzz.Common;
using FT.NetNetLicenseBL;

namespace eBuzz
{
    /// <summary>
    /// Starts the eBuzz back end: loads the settings and data, starts the channels, refreshes the
    /// data while auto update is on and takes the console commands pause, resume and stop.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Makes setting the colour, writing the line and resetting the colour one step, so lines
        /// from timer or event threads never take each other's colour.
        /// </summary>
        private static readonly object oScreenLock = new object();
        /// <summary>
        /// Stays null unless auto update is on, which is why Stop checks it before disposing.
        /// </summary>
        private static Timer oUpdateTimer = null;

        public static void Main(string[] args)
        {
            CommonMethods.SendScreenMessage += ShowScreenMessage;
            MessageEventProcessor.SendScreenMessage += ShowScreenMessage;
            // The MSMQ connections keep their threads alive, so the process is ended by Exit.
            if (!Start())
            {
                Environment.Exit(1);
            }
            string strCommand;
            // Commands are trimmed and lower-cased, so " Pause " counts as pause, and any other
            // text is ignored. ReadLine returns null when input closes, which ends the loop the
            // same way as "stop".
            while ((strCommand = Console.ReadLine()) != null && strCommand.Trim().ToLower() != "stop")
            {
                if (strCommand.Trim().ToLower() == "pause")
                {
                    ChannelManager.PauseChannels();
                }
                else if (strCommand.Trim().ToLower() == "resume")
                {
                    ChannelManager.ResumeChannels();
                }
            }
            Stop();
            Environment.Exit(0);
        }

        /// <summary>
        /// Loads everything from the databases, then creates and starts the channels. Returns
        /// false when the start failed.
        /// </summary>
        public static bool Start()
        {
            try
            {
                LoadSettings();
                LoadData();

                // Each channel has its own try, so one channel that fails to instantiate is logged
                // and the rest are still added.
                foreach (ChannelInfo channelInfo in ChannelManager.ChannelInfoList.Values)
                {
                    try
                    {
                        ChannelManager.AddChannelInstances(channelInfo);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteErrorLog("Program.cs", "Program", "Start", "Channel " + channelInfo.ChannelName + ": " + ex.ToString());
                    }
                }
                MessageEventProcessor.Initialize();
                ChannelManager.StartChannels();

                if (GenericConfigManager.EBUZZ_AUTO_UPDATE_FLAG)
                {
                    // The due time equals the period, so the first refresh comes one interval
                    // after start rather than at once.
                    oUpdateTimer = new Timer(UpdateData, null, GenericConfigManager.EBUZZ_AUTO_UPDATE_INTERVAL, GenericConfigManager.EBUZZ_AUTO_UPDATE_INTERVAL);
                }
                ShowScreenMessage(new ScreenMessageEventArgs("eBuzz started.", Color.Green));
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while loading or starting lands here. Main then exits with code 1
                // without calling Stop.
                LogWriter.WriteErrorLog("Program.cs", "Program", "Start", ex.ToString());
                ShowScreenMessage(new ScreenMessageEventArgs("eBuzz failed to start: " + ex.Message, Color.Red));
                return false;
            }
        }

        /// <summary>
        /// Reads the connection file, the licence and the settings, and marks the start of this
        /// instance in the database.
        /// </summary>
        public static void LoadSettings()
        {
            NameValueCollection oSettings = ConfigurationManager.AppSettings;
            // The setting is combined with the program folder. If the setting is an absolute path,
            // Path.Combine returns it unchanged, and if it is missing, Path.Combine throws, which
            // makes Start fail.
            DataManager.Initialize(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, oSettings["ConnectionFilePath"]));

            string strLicenseStatus;
            List<Feature> lstLicenseFeatures = NetNetLicense.ReadLicense(out strLicenseStatus);
            // Convert.ToBoolean turns a missing setting into false, but any text other than true
            // or false throws and fails the start.
            GenericConfigManager.PopulateConfigParamsFromDB(DataManager.WEBADMIN_CONN_STRING, oSettings["ManagerList"], oSettings["MasterMode"], oSettings["OnlineChannelBatch"], oSettings["OnlineChannelBatchSize"], lstLicenseFeatures, strLicenseStatus, Convert.ToBoolean(oSettings["STMPLogEnabled"]), Convert.ToBoolean(oSettings["DBMessageLogEnabled"]), oSettings["InstantsName"]);
            DataManager.UpdateStartTimeInDB();
        }

        /// <summary>
        /// Loads the masters, message categories, channels, managers, users and subscriptions in
        /// the order the loads depend on.
        /// </summary>
        public static void LoadData()
        {
            DataManager.PrepareUserCategory();
            DataManager.PrepareUserStatus();
            DataManager.GetProductTypeMaster();
            DataManager.GetRecoMsgCatFormats();
            DataManager.GetOdinCategoryMappingFromDB();
            ExternalDataSrc.Initialize();
            DataManager.PrepareMsgCatTypes();
            DataManager.PrepareChannelsAndGateways();
            DataManager.PrepareManagerList(GenericConfigManager.MULTI_INSTANTS, GenericConfigManager.ASSIGNED_MANAGERS);
            DataManager.PrepareUserDetails();
            DataManager.PrepareUserSubscriptions();
        }

        public static void Stop()
        {
            if (oUpdateTimer != null)
            {
                // The timer is disposed before the channels stop, so no new refresh is scheduled
                // while shutting down.
                oUpdateTimer.Dispose();
            }
            ChannelManager.StopChannels();
            MessageEventProcessor.DeInitialize();
            ShowScreenMessage(new ScreenMessageEventArgs("eBuzz stopped.", Color.Green));
        }

        /// <summary>
        /// Applies what changed in the databases since the last refresh time.
        /// </summary>
        public static void UpdateData(object state)
        {
            try
            {
                // UpdateRefreshTimeInDB runs only after all three updates succeed. Any exception
                // skips it and is only logged.
                DataSet dsUpdatedData = DataManager.GetUpdatedData();
                DataManager.UpdateMsgCat(dsUpdatedData.Tables[DataManager.TABLE_MSGCAT]);
                DataManager.UpdateUserDetails(dsUpdatedData.Tables[DataManager.TABLE_USER_DETAILS]);
                DataManager.UpdateUserSubscriptions(dsUpdatedData.Tables[DataManager.TABLE_USER_SUBCRIPTION]);
                DataManager.UpdateRefreshTimeInDB();
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrorLog("Program.cs", "Program", "UpdateData", ex.ToString());
            }
        }

        private static void ShowScreenMessage(ScreenMessageEventArgs data)
        {
            lock (oScreenLock)
            {
                ConsoleColor oColor;
                // The colour is matched to a ConsoleColor by its exact name, so Color.Green
                // becomes ConsoleColor.Green, while a name with no match, such as Orange, falls
                // back to Gray.
                Console.ForegroundColor = Enum.TryParse(data.TextColor.Name, out oColor) ? oColor : ConsoleColor.Gray;
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + data.Message);
                Console.ResetColor();
            }
        }
    }
}
