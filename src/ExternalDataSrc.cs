/*
 * Loads external lookup data into a static dictionary keyed by name. At present it holds only the
 * vendor TPA mapping table under "TPA". Initialize must run before dcAllDataDictionary is read,
 * and load failures are logged and rethrown.
 */
using System.Data;
using System;
using System.Collections.Generic;

namespace eBuzz.Common
{   
    public class ExternalDataSrc
    {
        public static Dictionary<string, object> dcAllDataDictionary;

        public static void Initialize()
        {            
            try
            {
                // A fresh dictionary on every call keeps repeated Initialize calls clear of Add's
                // duplicate-key error.
                dcAllDataDictionary = new Dictionary<string, object>();

                LoadTPAMappings();
            }
            catch (Exception exp)
            {
                LogWriter.WriteErrorLog("ExternalDataSrc.cs", "ExternalDataSrc", "Initialize", exp.ToString());
                throw exp;
            }
        }
        private static void LoadTPAMappings()
        {
            DataTable dtVendorTPAMappings = new DataTable();
            try
            {
                dtVendorTPAMappings = DataManager.dbOdin.ExecuteDataSet("stp_MUGetAllVendorTPAMapping").Tables[0];
                // An empty result adds no "TPA" entry, so readers must check that the key exists.
                if (dtVendorTPAMappings.Rows.Count > 0)
                {
                    dcAllDataDictionary.Add("TPA", dtVendorTPAMappings);
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteErrorLog("ExternalDataSrc.cs", "ExternalDataSrc", "LoadTPAMappings", e.ToString());
                throw;
            }
        }
    }
}
