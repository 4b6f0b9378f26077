// Stand-in for UsbLibrary's UsbHidPort, SpecifiedDevice and HIDDevice (the USB HID library the foot
// pedal is read through). There is no USB HID device here: no device is ever found, so the foot
// pedal is absent. A test can raise the port's events itself through the Raise... methods.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace UsbLibrary
{
    /// <summary>
    /// Watches for the HID device of VendorId and ProductId and passes on its input reports.
    /// </summary>
    internal class UsbHidPort : Component
    {
        public UsbHidPort(IContainer container)
        {
            container.Add(this);
        }

        public int VendorId { get; set; }

        public int ProductId { get; set; }

        public event EventHandler DeviceArrived;
        public event EventHandler DeviceRemoved;
        public event EventHandler SpecifiedDeviceArrived;
        public event EventHandler SpecifiedDeviceRemoved;
        public event DataReceivedEventHandler DataReceived;

        /// <summary>
        /// Device notifications would be sent to this window; there are none here.
        /// </summary>
        public void RegisterHandle(IntPtr handle)
        {
        }

        /// <summary>
        /// Looks for the specified device; none is ever found here.
        /// </summary>
        public void CheckDevicePresent()
        {
        }

        /// <summary>
        /// Device-change window messages; none arrive here.
        /// </summary>
        public void ParseMessages(ref Message m)
        {
        }

        public void RaiseSpecifiedDeviceArrived()
        {
            if (SpecifiedDeviceArrived != null)
                SpecifiedDeviceArrived(this, EventArgs.Empty);
        }

        /// <summary>
        /// An input report as the device would send it (byte 0 the report id).
        /// </summary>
        public void RaiseDataReceived(byte[] data)
        {
            if (DataReceived != null)
                DataReceived(this, new DataReceivedEventArgs(data));
        }
    }

    /// <summary>
    /// An open HID device.
    /// </summary>
    internal abstract class HIDDevice : IDisposable
    {
        public int OutputReportLength { get; protected set; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The HID device of one vendor and product id.
    /// </summary>
    internal class SpecifiedDevice : HIDDevice
    {
        private SpecifiedDevice()
        {
        }

        /// <summary>
        /// The device of that vendor and product id, or null when none is connected (always here).
        /// </summary>
        public static SpecifiedDevice FindSpecifiedDevice(int vendorId, int productId)
        {
            return null;
        }
    }
}
