// Stand-in for WMI (System.Management), which Mono doesn't implement: only the members that
// USBMonitor and Silabser call. Its watcher polls, every WITHIN interval on a background thread, the
// instance keys HKLM\SYSTEM\CurrentControlSet\Enum\USB\<VID_xxxx&PID_xxxx>\<instance> that the
// chip's driver (here stubs/device) writes, and raises its event class for each instance that
// appears (__InstanceCreationEvent) or vanishes (__InstanceDeletionEvent), with a TargetInstance of
// class Win32_USBControllerDevice whose Dependent names that device as Windows does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace System.Management
{
    /// <summary>
    /// Events pass from the polling thread started in ManagementEventWatcher.Start through Raise,
    /// which wraps a Win32_USBControllerDevice object as TargetInstance inside an event object
    /// named after the query's event class.
    /// </summary>
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; private set; }
    }

    public class ManagementPath
    {
        internal ManagementPath(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(string className, Dictionary<string, object> properties)
        {
            ClassPath = new ManagementPath(className);
            this.properties = properties;
        }

        public ManagementPath ClassPath { get; private set; }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }

    public class WqlEventQuery
    {
        /// <summary>
        /// This stub ignores the condition argument, unlike WMI, which applies it as the WHERE
        /// clause. Every USB instance that appears or vanishes is reported, whatever the condition
        /// says.
        /// </summary>
        public WqlEventQuery(string eventClassName, TimeSpan withinInterval, string condition)
        {
            EventClassName = eventClassName;
            WithinInterval = withinInterval;
        }

        internal string EventClassName { get; private set; }
        internal TimeSpan WithinInterval { get; private set; }
    }

    public class ManagementEventWatcher
    {
        private readonly WqlEventQuery query;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            this.query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            HashSet<string> known = Devices();
            Thread poll = new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(query.WithinInterval);
                    HashSet<string> now;
                    try
                    {
                        now = Devices();
                    }
                    catch (NullReferenceException)
                    {
                        continue; // Mono's registry throws for a key removed while it is read: poll again
                    }
                    IEnumerable<string> changed = query.EventClassName == "__InstanceCreationEvent" ? now.Except(known) : known.Except(now);
                    foreach (string device in changed.ToList())
                        Raise(device);
                    known = now;
                }
            });
            poll.IsBackground = true;
            poll.Start();
        }

        private void Raise(string deviceId)
        {
            string dependent = string.Format("\\\\{0}\\root\\cimv2:Win32_PnPEntity.DeviceID=\"{1}\"", Environment.MachineName, deviceId.Replace("\\", "\\\\"));
            ManagementBaseObject target = new ManagementBaseObject("Win32_USBControllerDevice", new Dictionary<string, object> { { "Dependent", dependent } });
            ManagementBaseObject newEvent = new ManagementBaseObject(query.EventClassName, new Dictionary<string, object> { { "TargetInstance", target } });
            EventArrivedEventHandler handler = EventArrived;
            if (handler != null)
                handler(this, new EventArrivedEventArgs(newEvent));
        }

        // The device IDs present now, such as USB\VID_10C4&PID_EA60\0001.
        private static HashSet<string> Devices()
        {
            HashSet<string> devices = new HashSet<string>();
            using (RegistryKey usb = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB"))
            {
                if (usb == null)
                    return devices;
                foreach (string device in usb.GetSubKeyNames())
                    using (RegistryKey instances = usb.OpenSubKey(device))
                        foreach (string instance in instances.GetSubKeyNames())
                            devices.Add(("USB\\" + device + "\\" + instance).ToUpperInvariant());
            }
            return devices;
        }
    }
}
