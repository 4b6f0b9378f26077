/*
 * Wraps a USB HID foot pedal with vendor 0x5f3 and product 0xff as a Windows Forms control, so
 * that device notifications arrive through its window. WndProc passes each window message to the
 * port's parser. The port's data event is moved onto the control's thread, where byte 1 of each
 * report is decoded into FootPedalKeys and raised as KeyPressed. Only the pedal-specific arrival
 * and removal events raise Connected and Disconnected.
 */
using System;
using UsbLibrary;
using System.Windows.Forms;

namespace Welteria.LandaTor.FootPedal
{
    /// <summary>
    /// This component represents a USB foot pedal
    /// </summary>
    public class UsbFootPedal : System.Windows.Forms.Control
    {
        private System.ComponentModel.Container components = null;
        private UsbHidPort usb = null;

        #region Flags Constants

        [Flags]
        public enum FootPedalKeys
        {
            None = 0,
            Fwd = 1,
            Play = 2,
            Rwd = 4
        }

        #endregion Flags Constants

        public UsbFootPedal()
        {
            // Built once here so that usb_OnDataReceived can pass the same delegate to BeginInvoke
            // on every report.
            handleUsbEvent = new HandleUsbEventDelegate(HandleUsbEvent);
            components = new System.ComponentModel.Container();
            usb = new UsbHidPort(components);
            usb.DeviceArrived += new EventHandler(usb_DeviceArrived);
            usb.DeviceRemoved += new EventHandler(usb_DeviceRemoved);
            usb.DataReceived += new DataReceivedEventHandler(usb_OnDataReceived);
            // These IDs must match the ones IsPresent searches for, or the two will disagree about
            // which device is the pedal.
            usb.ProductId = 0xff;
            usb.VendorId = 0x5f3;
            usb.SpecifiedDeviceArrived += new EventHandler(usb_SpecifiedDeviceArrived);
            usb.SpecifiedDeviceRemoved += new EventHandler(usb_SpecifiedDeviceRemoved);

            // The handle has to exist before RegisterHandle. Without it, no device messages reach
            // WndProc, and so none reach the port.
            CreateHandle();
            if (IsHandleCreated)
            {
                usb.RegisterHandle(Handle);
            }
        }

        /// <summary>
        /// Arrival and removal of any USB device only trigger a presence check. They never raise
        /// this control's events directly.
        /// </summary>
        private void usb_DeviceRemoved(object sender, System.EventArgs e)
        {
            usb.CheckDevicePresent();
        }

        private void usb_SpecifiedDeviceRemoved(object sender, System.EventArgs e)
        {
            OnDisconnected();
        }

        private void usb_SpecifiedDeviceArrived(object sender, System.EventArgs e)
        {
            OnConnected();
        }

        private void usb_DeviceArrived(object sender, System.EventArgs e)
        {
            usb.CheckDevicePresent();
        }

        /// <summary>
        /// Returns whether or not a foot pedal is connected.
        /// </summary>
        public static bool IsPresent
        {
            get
            {
                // Finds the pedal independently of any instance, then disposes it at once, because
                // only its existence matters here.
                SpecifiedDevice dev = SpecifiedDevice.FindSpecifiedDevice(0x5f3, 0xff);
                if (dev != null)
                {
                    dev.Dispose();
                    return true;
                }
                return false;
            }
        }

        #region USB Event Handling

        private delegate void HandleUsbEventDelegate(DataReceivedEventArgs args);

        private readonly HandleUsbEventDelegate handleUsbEvent = null;

        private void HandleUsbEvent(DataReceivedEventArgs args)
        {
            // Reports shorter than two bytes are dropped without raising KeyPressed.
            if (args.data.Length >= 2)
            {
                FootPedalKeys keys = FootPedalKeys.None;
                // Each value equals the OR of the flag values, so 0x05 is 1|4, which gives
                // Fwd|Rwd. 0x00 is a release and still raises KeyPressed with None. Any value
                // above 0x07 matches no case and also raises None.
                switch (args.data[1])
                {
                    case 0x00:
                        keys = FootPedalKeys.None;
                        break;
                    case 0x01:
                        keys = FootPedalKeys.Fwd;
                        break;
                    case 0x02:
                        keys = FootPedalKeys.Play;
                        break;
                    case 0x03:
                        keys = FootPedalKeys.Fwd | FootPedalKeys.Play;
                        break;
                    case 0x04:
                        keys = FootPedalKeys.Rwd;
                        break;
                    case 0x05:
                        keys = FootPedalKeys.Fwd | FootPedalKeys.Rwd;
                        break;
                    case 0x06:
                        keys = FootPedalKeys.Play | FootPedalKeys.Rwd;
                        break;
                    case 0x07:
                        keys = FootPedalKeys.Fwd | FootPedalKeys.Play | FootPedalKeys.Rwd;
                        break;

                }
                OnKeyPressed(keys);
            }
        }


        #endregion USB Event Handling

        #region Events

        /// <summary>
        /// Occurs when one or more foot pedal keys are pressed.
        /// </summary>
        public event EventHandler<EventArgs<FootPedalKeys>> KeyPressed;

        protected virtual void OnKeyPressed(FootPedalKeys keys)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot leave a null delegate to invoke.
            EventHandler<EventArgs<FootPedalKeys>> handler = KeyPressed;
            if (handler != null)
                handler(this, new EventArgs<FootPedalKeys>(keys));
        }

        /// <summary>
        /// Occurs when a foot pedal is connected to the PC.
        /// </summary>
        public event EventHandler Connected;

        protected virtual void OnConnected()
        {
            EventHandler handler = Connected;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when a foot pedal is disconnected from the PC.
        /// </summary>
        public event EventHandler Disconnected;

        protected virtual void OnDisconnected()
        {
            EventHandler handler = Disconnected;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion Events

        private void usb_OnDataReceived(object sender, DataReceivedEventArgs args)
        {
            // Data can arrive off the UI thread. BeginInvoke queues the handling on the control's
            // thread without blocking the caller.
            if (InvokeRequired)
                BeginInvoke(handleUsbEvent, args);
            else
                HandleUsbEvent(args);
        }

        protected override void WndProc(ref Message m)
        {
            // The port sees every message before the base control handles it.
            usb.ParseMessages(ref m);
            base.WndProc(ref m);
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This is the container passed to UsbHidPort's constructor.
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
