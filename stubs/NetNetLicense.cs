// Stand-in for the licence server client FT.NetNetLicenseBL. It always refuses: the status is
// never "ON" and no feature is granted, whatever the setting, key or date.
using System.Collections.Generic;

namespace FT.NetNetLicenseBL
{
    public class Feature
    {
        public string MappedConfigKey { get; set; }

        public string FeatureValue { get; set; }
    }

    public class NetNetLicense
    {
        /// <summary>
        /// Reads the licence: the status is "REFUSED" and the feature list is empty.
        /// </summary>
        public static List<Feature> ReadLicense(out string strLicenseStatus)
        {
            strLicenseStatus = "REFUSED";
            return new List<Feature>();
        }
    }
}
