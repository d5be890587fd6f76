/*
 * Reads the device details and the active SIM's details through a DeviceManager, which is disposed
 * when the using block ends, and prints them. Missing or invalid device details only change the
 * first line printed, while a missing or invalid SIM ends the run right there.
 */
using System;
using Nokia.Device.Utilities.Core;
using Nokia.Device.Utilities.Data;
using Nokia.Device.Utilities.Interface;

namespace DeviceUtilitiesExample
{
    /// <summary>
    /// Plays an app that reads the device and SIM details.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (IDeviceManager manager = new DeviceManager())
            {
                DeviceData device = manager.GetDeviceDetails();
                Console.WriteLine(device != null && device.HasValidData() ? "IMEI: " + device.IMEI : "No device details");

                SimData sim = manager.GetActiveSimDetails();
                if (sim == null || !sim.HasValidData())
                {
                    Console.WriteLine("No SIM details");
                    return;
                }
                Console.WriteLine("IMSI: " + sim.IMSI);
                Console.WriteLine("MCC: " + sim.MCC + "  MNC: " + sim.MNC + "  MSIN: " + sim.BaseMSIN);
                // BitConverter gives dash-separated hex such as "AB-CD"; removing the dashes
                // prints "ABCD".
                Console.WriteLine("Hashed MSIN: " + BitConverter.ToString(sim.HashedMSIN).Replace("-", ""));
                Console.WriteLine("Country: " + sim.CountryCode + "  US or Canada: " + sim.IsMCCBelongsToUsOrCanada());
                Console.WriteLine("LAC: " + sim.LAC + "  Cell: " + sim.CellId);
            }
        }
    }
}
