/*
 * Checks the static helpers in CommonMethods with fixed inputs: gateway parameter parsing, seconds
 * counted from the start of 1980, character checks, the maximum message length and the
 * recommendation sender list. Only the length test needs a second AppDomain, because a domain's
 * configuration file is fixed when the domain is created.
 */
using System;
using System.IO;
using eBuzz.Common;
using Xunit;

namespace eBuzz.Tests
{
    public class HelperTests
    {
        [Fact]
        public void GetGatewayParamValueFindsEachKey()
        {
            // Parameters are key>value pairs joined by ^. A value may contain characters such as $
            // and backslashes. A missing key gives an empty string, not null.
            string strParams = "URL>http://localhost/sms^User>ebuzz^QueuePath>.\\private$\\in";

            Assert.Equal("http://localhost/sms", CommonMethods.GetGatewayParamValue(strParams, "URL"));
            Assert.Equal("ebuzz", CommonMethods.GetGatewayParamValue(strParams, "User"));
            Assert.Equal(".\\private$\\in", CommonMethods.GetGatewayParamValue(strParams, "QueuePath"));
            Assert.Equal("", CommonMethods.GetGatewayParamValue(strParams, "Password"));
        }

        [Fact]
        public void GetDateOffsetSecondsCountsFrom1980()
        {
            // One day after the start of 1980 is 86400 seconds. The string overload parses the
            // time, so 01:01:01 gives 3600 + 60 + 1 = 3661.
            Assert.Equal(86400, CommonMethods.GetDateOffsetSeconds(new DateTime(1980, 1, 2)));
            Assert.Equal(3661, CommonMethods.GetDateOffsetSeconds("1980-01-01 01:01:01"));
        }

        [Fact]
        public void IsNumericAndIsAlphaNumericCheckEveryCharacter()
        {
            Assert.True(CommonMethods.IsNumeric("0123"));
            Assert.False(CommonMethods.IsNumeric("12a"));
            Assert.True(CommonMethods.IsAlphaNumeric("Ab12"));
            Assert.False(CommonMethods.IsAlphaNumeric("Ab-12"));
        }

        [Fact]
        public void GetMaxMessageLengthReadsTheSettingElseDefault()
        {
            // This domain's configuration has no such setting, so the default of 7900 is returned.
            Assert.Equal(7900, CommonMethods.GetMaxMessageLength());

            // The setting is read from the configuration file of a domain of its own.
            string strConfig = Path.Combine(Path.GetTempPath(), "eBuzzMaxLength.config");
            File.WriteAllText(strConfig, "<configuration><appSettings><add key=\"MessageContentMaxLength\" value=\"160\" /></appSettings></configuration>");
            // The new domain loads the test binaries through ApplicationBase but reads the
            // temporary file, whose value is 160.
            AppDomain oDomain = AppDomain.CreateDomain("MaxLength", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = strConfig });
            try
            {
                oDomain.DoCallBack(ReadMaxMessageLength);
                Assert.Equal(160, oDomain.GetData("MaxLength"));
            }
            finally
            {
                AppDomain.Unload(oDomain);
            }
        }

        /// <summary>
        /// Runs inside the other domain. A callback cannot return a value, so SetData passes the
        /// result back to be read with GetData.
        /// </summary>
        private static void ReadMaxMessageLength()
        {
            AppDomain.CurrentDomain.SetData("MaxLength", CommonMethods.GetMaxMessageLength());
        }

        [Fact]
        public void GetRecoSenderListTakesTheSendersOfAllowedRecoChannels()
        {
            string strPrevious = GenericConfigManager.EBUZZ_ALLOWED_CHANNEL;
            // Only RECOMMENDATION-TA is expected to yield a sender here: SMS is not a
            // recommendation entry, and RECOMMENDATION-XX maps to none.
            GenericConfigManager.EBUZZ_ALLOWED_CHANNEL = "SMS,RECOMMENDATION-TA,RECOMMENDATION-XX";
            try
            {
                Assert.Equal(new[] { "TECHADV" }, CommonMethods.GetRecoSenderList());
            }
            finally
            {
                // The setting is static and shared, so it is restored even when the assert fails.
                GenericConfigManager.EBUZZ_ALLOWED_CHANNEL = strPrevious;
            }
        }
    }
}
