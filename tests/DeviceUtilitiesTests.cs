/*
 * Tests for DeviceManager through IDeviceManager. Each test sets device values with Given, then
 * reads device and SIM details. Given remembers the first earlier value of each key, and Dispose,
 * which xUnit calls after every test, writes those values back so one test's IMSI or IMEI never
 * reaches the next. The SIM cases show the MNC padded to two or three digits, the MSIN split off
 * the IMSI and hashed, and the country derived from the MCC. A disposed manager, a missing IMSI or
 * a missing IMEI give null results instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Nokia.Device.Utilities.Core;
using Nokia.Device.Utilities.Data;
using Nokia.Device.Utilities.Interface;
using PhoneStandIn;
using Xunit;

namespace Tests
{
    public class DeviceUtilitiesTests : IDisposable
    {
        /// <summary>
        /// Holds the value each key had before this test first changed it.
        /// </summary>
        readonly Dictionary<string, string> saved = new Dictionary<string, string>();

        /// <summary>
        /// Gives the stand-in device its settings for this test.
        /// </summary>
        void Given(string key, string value)
        {
            // Only the first Given of a key saves anything, so calling Given twice on one key
            // still restores the true original.
            if (!saved.ContainsKey(key))
            {
                saved[key] = Device.Get(key);
            }
            Device.Set(key, value);
        }

        public void Dispose()
        {
            // Puts back every saved key. This is needed because Device settings outlive the test
            // instance.
            foreach (KeyValuePair<string, string> pair in saved)
            {
                Device.Set(pair.Key, pair.Value);
            }
        }

        [Fact]
        public void DeviceDetailsGiveImei()
        {
            Given("IMEI", "490154203237518");
            // Disposing the manager at the end of the block releases its native side.
            using (IDeviceManager manager = new DeviceManager())
            {
                DeviceData device = manager.GetDeviceDetails();
                Assert.Equal("490154203237518", device.IMEI);
                Assert.True(device.HasValidData());
            }
        }

        [Fact]
        public void SimDetailsComeFromImsiAndNetwork()
        {
            // MCC 244 with MNC "5" pads the MNC to "05". The base MSIN is the IMSI after "24405",
            // which is 1234567890.
            Given("IMSI", "244051234567890");
            Given("MCC", "244");
            Given("MNC", "5");
            using (IDeviceManager manager = new DeviceManager())
            {
                SimData sim = manager.GetActiveSimDetails();
                Assert.Equal("244051234567890", sim.IMSI);
                Assert.Equal("244", sim.MCC);
                Assert.Equal("05", sim.MNC);
                Assert.Equal("1234567890", sim.BaseMSIN);
                // HashedMSIN is the SHA-1 of the base MSIN's UTF-8 bytes.
                Assert.Equal(SHA1.HashData(Encoding.UTF8.GetBytes("1234567890")), sim.HashedMSIN);
                Assert.Equal("FI", sim.CountryCode);
                Assert.False(sim.IsMCCBelongsToUsOrCanada());
                Assert.True(sim.HasValidData());
            }
        }

        [Fact]
        public void ThreeDigitNetworkCodeInUsOrCanada()
        {
            // MCC 310 pads MNC "26" to three digits, "026". Removing "310026" from the IMSI leaves
            // 555000111, and the country is US.
            Given("IMSI", "310026555000111");
            Given("MCC", "310");
            Given("MNC", "26");
            using (IDeviceManager manager = new DeviceManager())
            {
                SimData sim = manager.GetActiveSimDetails();
                Assert.Equal("026", sim.MNC);
                Assert.Equal("555000111", sim.BaseMSIN);
                Assert.Equal("US", sim.CountryCode);
                Assert.True(sim.IsMCCBelongsToUsOrCanada());
            }
        }

        [Fact]
        public void UnknownCountryGivesEmptyCode()
        {
            // An MCC with no country gives an empty code, not null or an exception.
            Given("IMSI", "999011234");
            Given("MCC", "999");
            Given("MNC", "1");
            using (IDeviceManager manager = new DeviceManager())
            {
                Assert.Equal("", manager.GetActiveSimDetails().CountryCode);
            }
        }

        [Fact]
        public void DisposeReleasesTheNativeSide()
        {
            // Created without using, so Dispose can be called before the getters. After it, both
            // getters return null rather than throwing.
            IDeviceManager manager = new DeviceManager();
            manager.Dispose();
            Assert.Null(manager.GetDeviceDetails());
            Assert.Null(manager.GetActiveSimDetails());
        }

        [Fact]
        public void NoSimGivesNoSimDetails()
        {
            // An empty IMSI means no SIM details. Device details still come back.
            Given("IMSI", "");
            using (IDeviceManager manager = new DeviceManager())
            {
                Assert.Null(manager.GetActiveSimDetails());
                Assert.NotNull(manager.GetDeviceDetails());
            }
        }

        [Fact]
        public void FailedInitializationGivesNothing()
        {
            // An empty IMEI makes initialization fail, so neither getter returns details.
            Given("IMEI", "");
            using (IDeviceManager manager = new DeviceManager())
            {
                Assert.Null(manager.GetDeviceDetails());
                Assert.Null(manager.GetActiveSimDetails());
            }
        }
    }
}
