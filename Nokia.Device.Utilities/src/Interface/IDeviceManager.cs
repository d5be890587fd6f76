using System;
using Nokia.Device.Utilities.Data;

namespace Nokia.Device.Utilities.Interface
{

    /// <summary>
    /// Sim State indicates the current state of the SIM.
    /// NOTE: This enum and call back function is reserved for future use.
    /// </summary>
    public enum SimState
    {
        /// <summary>
        /// The explicit 0 fixes the starting value, and the members after it take 1 and 2 in order.
        /// Inserting or reordering members changes the numeric value of every member that follows.
        /// </summary>
        SIMREMOVED=0,
        SIMINSERTED,
        ACTIVESIMCHANGED
    
    };

    /// <summary>
    /// This facilitates Device Manager to make the callback
    /// when the sim state is changed. (removed or inserted)
    /// NOTE: This delegate and event handler is reserved for future use.!
    /// </summary>
    /// <param name="state"></param>
    public delegate void SimStateChangedHandler(SimState state);

    /// <summary>
    /// IDeviceManager exposes the mehtods to get active sim and device details.
    /// define and populate 'SimStateChanged' event to notify the sim state.
    /// </summary>
    public interface IDeviceManager: IDisposable
    {
        /// <summary>
        /// Device Manager shall Expose a method to get the Device Details like its IMEI number. 
        /// </summary>
        /// <returns>DeviceData</returns>
        DeviceData GetDeviceDetails();
        
        /// <summary>
        /// Device Manager shall Expose a method to get the Active Sim Details 
        /// which is inserted currently. 
        /// Sim details inludes imsi, mcc, mnc and lac, cell id
        /// </summary>
        /// <returns>SimData</returns>
        SimData GetActiveSimDetails();

        /// <summary>
        /// Address for 'SimStateChanged' delegate.
        /// </summary>
        event SimStateChangedHandler SimStateChanged;

    }
}
