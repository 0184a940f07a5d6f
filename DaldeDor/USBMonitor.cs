using System;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Text.RegularExpressions;

namespace usbMonitor
{
    /// <summary>
    /// 一个USB设备的VID和PID，取自WMI事件中的Win32_USBControllerDevice
    /// </summary>
    public class USBControllerDevice
    {
        public ushort VID { get; set; }
        public ushort PID { get; set; }
    }

    /// <summary>
    /// Watches USB devices being plugged in and pulled out through WMI, and releases a serial
    /// port whose device may already be gone.
    /// </summary>
    public class USBMonitor
    {
        private ManagementEventWatcher insertWatcher;   //插入监视
        private ManagementEventWatcher removeWatcher;   //拔出监视

        /// <summary>
        /// Starts one watcher for __InstanceCreationEvent and one for __InstanceDeletionEvent of
        /// Win32_USBControllerDevice, each polled within the given interval.
        /// </summary>
        public void AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
        {
            insertWatcher = StartWatcher("__InstanceCreationEvent", usbInsertHandler, withinInterval);
            removeWatcher = StartWatcher("__InstanceDeletionEvent", usbRemoveHandler, withinInterval);
        }

        private static ManagementEventWatcher StartWatcher(string eventClass, EventArrivedEventHandler handler, TimeSpan withinInterval)
        {
            WqlEventQuery query = new WqlEventQuery(eventClass, withinInterval, "TargetInstance ISA 'Win32_USBControllerDevice'");
            ManagementEventWatcher watcher = new ManagementEventWatcher(query);
            watcher.EventArrived += handler;
            watcher.Start();
            return watcher;
        }

        /// <summary>
        /// Reads the VID and PID as hex from the Dependent path of the event's TargetInstance,
        /// for example ...DeviceID="USB\\VID_10C4&amp;PID_EA60\\0001". An event that names no
        /// such device gives an empty array.
        /// </summary>
        public static USBControllerDevice[] WhoUSBControllerDevice(EventArrivedEventArgs e)
        {
            ManagementBaseObject instance = e.NewEvent["TargetInstance"] as ManagementBaseObject;
            string dependent = instance == null ? null : instance["Dependent"] as string;
            Match match = Regex.Match(dependent ?? "", @"VID_([0-9A-F]{4})&PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                return new USBControllerDevice[0];
            }
            USBControllerDevice device = new USBControllerDevice();
            device.VID = Convert.ToUInt16(match.Groups[1].Value, 16);
            device.PID = Convert.ToUInt16(match.Groups[2].Value, 16);
            return new USBControllerDevice[] { device };
        }

        /// <summary>
        /// Closes the port. A device already pulled out makes Close throw; that is swallowed, and
        /// the port ends closed.
        /// </summary>
        public void SafeDisconnect(SerialPort port)
        {
            SafeDisconnect(port, null);
        }

        /// <summary>
        /// Closes the base stream first, when given, then the port, swallowing what a device
        /// already pulled out throws.
        /// </summary>
        public void SafeDisconnect(SerialPort port, Stream baseStream)
        {
            try
            {
                if (baseStream != null)
                {
                    baseStream.Close();
                }
            }
            catch
            {
            }
            try
            {
                if (port.IsOpen)
                {
                    port.Close();
                }
            }
            catch
            {
            }
        }
    }
}
