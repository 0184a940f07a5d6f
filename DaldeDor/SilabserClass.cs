/*
 * Drives one USB serial device identified by a vendor and product ID: it finds the COM port the
 * device is on, opens it at 9600 baud, sends raw bytes and hands received chunks to subscribers.
 * The constructor starts a USBMonitor watch with a one-second interval. On a matching arrival the
 * handler disconnects, calls InitPort and raises Insert; on a matching removal it disconnects and
 * raises PullOut. InitPort keeps only the registry-derived names of ports that are actually
 * present, and OpenDev opens the first of them. comList stays null until InitPort has run, so
 * InitPort must come before OpenDev.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;
using System.Security.Permissions;
using System.Management;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using usbMonitor;
using System.IO;

//silab固件的VID和PID，写在驱动参数中

namespace DaldeDor
{
    public class Silabser
    {
        private List<string> comList;     //能查找到的串口列表

        private SerialPort port;          //机箱与实仪监测仪传输用的串口对象
        private SilabserChangedEventHandler silabserChanged; //处理实仪检测仪数据返回的delegate
        private DeviceStatusChangedEventHandler deviceStatusChanged;    //实仪检测仪插入/拔出回调函数

        /// <summary>
        /// 实仪检测仪数据返回事件
        /// </summary>
        public event SilabserChangedEventHandler DataChanged //处理实仪检测仪数据返回的delegate对象
        {
            add
            {

                SilabserChangedEventHandler handler2;  //当前委托对象
                SilabserChangedEventHandler handler = silabserChanged;
                SilabserChangedEventHandler origin;

                //用无锁的方式做的加法
                //原理是：查看当前即将要操作的值SilabserChanger，是否有另外一个线程已经改变它了
                //如果扔未改变，则可以继续操作；否则从新操作
                do
                {
                    // CompareExchange returns the value it found. If that equals origin, the
                    // combined delegate was stored; otherwise another thread changed the field,
                    // and the loop retries against the value just returned.
                    origin = handler;
                    handler2 = (SilabserChangedEventHandler)Delegate.Combine(origin, value);
                    handler = Interlocked.CompareExchange<SilabserChangedEventHandler>(ref silabserChanged, handler2, origin);
                } while (handler != origin);

            }
            remove
            {
                SilabserChangedEventHandler handler2;   //当前委托对象
                SilabserChangedEventHandler handler = silabserChanged;
                SilabserChangedEventHandler origin;


                //用无锁的方式做的减法，同add处理方式
                do
                {
                    origin = handler;
                    // Removing a handler that was never added leaves the delegate unchanged, so
                    // without contention the swap succeeds on the first pass.
                    handler2 = (SilabserChangedEventHandler)Delegate.Remove(origin, value);
                    handler = Interlocked.CompareExchange<SilabserChangedEventHandler>(ref silabserChanged, handler2, origin);
                } while (handler != origin);
            }
        }

        /// <summary>
        /// 实仪检测仪插入/拔出回调函数
        /// </summary>
        public event DeviceStatusChangedEventHandler DeviceStatusChanged
        {
            add
            {
                DeviceStatusChangedEventHandler handler2;  //当前委托对象
                DeviceStatusChangedEventHandler handler = deviceStatusChanged;
                DeviceStatusChangedEventHandler origin;
                do
                {
                    origin = handler;
                    handler2 = (DeviceStatusChangedEventHandler)Delegate.Combine(origin, value);
                    handler = Interlocked.CompareExchange<DeviceStatusChangedEventHandler>(ref deviceStatusChanged, handler2, origin);
                } while (handler != origin);
            }
            remove
            {
                DeviceStatusChangedEventHandler handler2;  //当前委托对象
                DeviceStatusChangedEventHandler handler = deviceStatusChanged;
                DeviceStatusChangedEventHandler origin;

                do
                {
                    origin = handler;
                    handler2 = (DeviceStatusChangedEventHandler)Delegate.Remove(origin, value);
                    handler = Interlocked.CompareExchange<DeviceStatusChangedEventHandler>(ref deviceStatusChanged, handler2, origin);
                } while (handler != origin);
            }
        }
	#region 属性

        bool isConnect = false;               //是否连接成功
        /// <summary>
        /// These defaults are compared with each USB event's VID and PID and formatted as four hex
        /// digits for the registry search, e.g. 0x10c4 becomes "10C4". Changes made through Pid or
        /// Vid take effect on the next event or InitPort call.
        /// </summary>
        private ushort pid = 0xEA60;
        private ushort vid = 0x10c4;
        USBMonitor myusb;
        /// <summary>
        /// Assigned only in OpenDev after Open succeeds; nothing in this class sets it back to
        /// null.
        /// </summary>
        private Stream baseStream;
        
        #region 只读属性
/// <summary>
        /// 是否连接
        /// </summary>
        public bool IsConnect
        {
            get { return isConnect; }
        }

	#endregion

        /// <summary>
        /// 固件PID
        /// </summary>
        public ushort Pid
        {
            get { return pid; }
            set { pid = value; }
        }
        /// <summary>
        /// 固件VID
        /// </summary>
        public ushort Vid
        {
            get { return vid; }
            set { vid = value; }
        }
        /// <summary>
        /// 可用的无重名串口列表
        /// </summary>
        public List<string> ComList
        {
            get { return comList; }
        }
        /// <summary>
        /// 对外部提供的串口对象
        /// </summary>
        public SerialPort Port
        {
            get { return port; }
        }
	#endregion
	#region--构造


        public Silabser()  //构造函数   构造一个串口对象
        {
            port = new SerialPort();
            myusb = new USBMonitor();
            EventArrivedEventHandler eventHandler = new EventArrivedEventHandler(USBEventHandler);
            // One handler serves both the insertion and the removal watcher, and it tells them
            // apart by the WMI event class name.
            myusb.AddUSBEventWatcher(eventHandler, eventHandler, new TimeSpan(0, 0, 1));
            port.BaudRate = 9600;
            port.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
        }

        private void USBEventHandler(object sender, EventArrivedEventArgs e)
        {
            if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
            {
                // An event can report several controller devices, and the loop does not stop at
                // the first match, so each matching entry repeats the disconnect, rescan and
                // notification.
                USBControllerDevice[] USBDevices = USBMonitor.WhoUSBControllerDevice(e);
                for (int i = 0; i < USBDevices.Length; i++)
                {
                    USBControllerDevice ctlDevice = USBDevices[i];
                    if (ctlDevice.VID == vid && ctlDevice.PID == pid)//匹配VID PID信号包枚举出的设备
                    {
                        try
                        {
                            // Any port still held from an earlier connection is released before
                            // comList is rebuilt. The port is not opened here; OpenDev still has
                            // to be called after Insert.
                            SafeDisconnect();
                            InitPort();
                            if (deviceStatusChanged != null)
                            {
                                deviceStatusChanged(DeviceStatus.Insert);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from the rescan or from a subscriber are written to the
                            // console and not passed back to the monitor.
                            Console.Write(ex.Message + "\r\n" + ex.StackTrace);
                        }


                    }

                }
            }
            else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
            {
                USBControllerDevice[] USBDevices = USBMonitor.WhoUSBControllerDevice(e);
                for (int i = 0; i < USBDevices.Length; i++)
                {
                    USBControllerDevice ctlDevice = USBDevices[i];
                    if (ctlDevice.VID == vid && ctlDevice.PID == pid)//匹配VID PID信号包枚举出的设备
                    {
                        try
                        {
                            // Removal only disconnects; comList keeps its last contents until the
                            // next InitPort or a failed OpenDev.
                            SafeDisconnect();
                            if (deviceStatusChanged != null)
                            {
                                deviceStatusChanged(DeviceStatus.PullOut);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.Write(ex.Message + "\r\n" + ex.StackTrace);
                        }
                    }

                }
            }
        }
        public USBMonitor USBmonitor
        {
            get
            {
                return myusb;
            }
        }
        /// <summary>
        /// The stream overload is used once an open has succeeded, because baseStream is assigned
        /// only then. isConnect is always cleared.
        /// </summary>
        public void SafeDisconnect()
        {
            if (baseStream!= null)
                myusb.SafeDisconnect(port, baseStream);
            else
                myusb.SafeDisconnect(port);
            isConnect = false;
        }
       public void InitPort()   //一、更换USB接口时变动检查
        {
            //1、找到当前VID PID 所有的叫实意的所有com口
            comList = ComPortNames(vid.ToString("X4"), pid.ToString("X4"));

            //2针对SILAB芯片开发的  CP2101  转串口映射关系，得到可能重复的com端口
            string[] coms = Comstatic.GetSerialPortNames();
            bool find = false;
            List<string> realname = new List<string>();
            // Keeps the candidates that appear among the SERIALCOMM names, in the order Comstatic
            // returned them; find records whether anything was added.
            if (coms != null && coms.Length > 0)
            {
                foreach (string com in coms)
                {
                    if (comList.Contains(com))   //方法一可能找出了重复串口，需进一步修正
                    {
                        realname.Add(com);
                        find = true;
                    }
                }
            }
            //方法2纠错
            if (realname == null || realname.Count == 0)
            {
                coms = SerialPort.GetPortNames();
                // Accepts COM1 to COM99. For a name such as "COM7" the match is the whole name,
                // and names that do not match are left unchanged.
                string pattern = @"(COM[1-9][0-9]?)";
                for (int i = 0; i < coms.Length; i++)
                {
                    if (System.Text.RegularExpressions.Regex.IsMatch(coms[i], pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    {
                        string serName = System.Text.RegularExpressions.Regex.Match(coms[i], pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Value;
                        serName.Trim("()".ToCharArray());
                        coms[i] = serName;
                    }
                }
                if (coms != null && coms.Length > 0)
                {
                    foreach (string com in coms)
                    {
                        if (comList.Contains(com))   //方法一可能找出了重复串口，需进一步修正
                        {
                            realname.Add(com);
                            find =true;
                        }
                    }
                }

            }
            // Clear empties the old list object before the field is pointed at realname, so a
            // caller still holding the list from ComList sees it emptied.
            comList.Clear();
            comList = realname;       //方法2修正后的com端口列表
            if (!find)
            {
                comList.Clear();
            }
       }

	#endregion
	#region --功能函数 初始化串口 关闭串口 开启串口 发送命令 接受命令 字符  十六进制转换
        public void sendCommand(byte[] bytes)
        {
            SendBytes(bytes);
        }
        public void closeDev()
        {
            if (port.IsOpen)
            {
                port.Close();
                isConnect = false;
            }
        }
        public void OpenDev(string comName)
         {
                // Only the first name left by InitPort is tried. An empty list or an already open
                // port makes the call do nothing.
                if (comList.Count > 0)
                {
                    if (!port.IsOpen)
                    {
                        try
                        {
                            // If the name is rejected, the exception is ignored and Open below
                            // runs with whatever PortName was set before.
                            port.PortName = comList[0];

                        }
                        catch
                        {

                        }
                        try
                        {
                            port.Open();
                            isConnect = true;
                            baseStream = port.BaseStream;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("打开端口错误：" + e.Message);
                            // After a failed open the list is emptied, so later OpenDev calls do
                            // nothing until InitPort runs again on the next matching insertion.
                            comList.Clear();
                        }
                    }
                }
        }
        /// <summary>
         /// 将byte序列发送到端口
         /// </summary>
         /// <param name="bytes"></param>
         private void SendBytes(byte[] bytes)
        {
            // Bytes are dropped when the array is null or the port is closed, and write errors are
            // swallowed, so the caller gets no sign of failure.
            if (!(bytes == null || port.IsOpen == false))
            {
                try
                {
                    port.Write(bytes, 0, bytes.Length);
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// 端口数据接受函数
        /// </summary>
     private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {

            try
            {
                // Each DataReceived call reads whatever is buffered, up to 1024 bytes, so one
                // device message can be split across calls or several can arrive together.
                // Subscribers get these raw chunks, and an exception from a subscriber is
                // swallowed by the empty catch.
                byte[] buffer = new byte[1024];
                int read = port.Read(buffer, 0, buffer.Length);
                byte[] data = new byte[read];
                // The exact-length copy makes data.Length equal the bytes read, e.g. 5 bytes read
                // give a 5-element array, not the 1024-byte buffer.
                Array.Copy(buffer, data, read);
                if (silabserChanged!=null)
                {
                    silabserChanged(data);
                }
            }
            catch
            { }
        }
         /// <summary>
         /// 把字节转换为字符串
         /// </summary>
         /// <param name="bytes">byte序列</param>
         /// <param name="str">每个字节的分割符</param>
         /// <returns>转换好的字符串</returns>
         public static  string ByteToHex(byte[] bytes, string str)
         {
             // The separator is appended after every byte, so {0x0A, 0xFF} with " " gives "0A FF "
             // with a trailing space; an empty array gives an empty string.
             string res = "";
             foreach (byte b in bytes)
             {
                 res += b.ToString("X2") + str;
             }
             return res;
         }
         /// <summary>
         /// 把字节转换为字符串，每个字节以空格分割
         /// </summary>
         /// <param name="bytes">Byte序列</param>
         /// <returns>转换好的字符串</returns>
         public static string ByteToHex(byte[] bytes)
         {
             return ByteToHex(bytes, " ");
         }
	#endregion

    /// <summary>
    /// Passed to DeviceStatusChanged: Insert after a matching arrival and rescan, PullOut after a
    /// matching removal.
    /// </summary>
    public enum DeviceStatus
        {
            Insert = 0,
            PullOut = 1
         }
        public delegate void DeviceStatusChangedEventHandler( DeviceStatus status);
        public delegate void SilabserChangedEventHandler(Byte[] data);

        /// <summary>
        /// Walks
        /// HKLM\SYSTEM\CurrentControlSet\Enum\USB\VID_xxxx&amp;PID_xxxx\&lt;instance&gt;\Device
        /// Parameters\PortName. Each instance key with Device Parameters adds one name, which is
        /// why InitPort checks the result against the ports actually present.
        /// </summary>
        private static List<string> ComPortNames(string VID, string PID)
         {
             // The dot matches any one character, which covers the separator between the two IDs
             // in key names. Only the start is anchored, so a key name that continues after the
             // PID still matches.
             String pattern = String.Format("^VID_{0}.PID_{1}", VID, PID);

             Regex _rexEnumDevices = new Regex(pattern, RegexOptions.IgnoreCase);
             List<string> comports = new List<string>();
             try
             {
                 RegistryKey enumKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum");
                 string[] busKeyNames = enumKey.GetSubKeyNames();//usb下的第二级子项
                 // Every bus key under Enum is opened, but only the one named exactly "USB" is
                 // searched.
                 foreach (string key in busKeyNames)
                 {
                     RegistryKey busKey = enumKey.OpenSubKey(key);
                     if (key == "USB")
                     {
                         string[] deviceKeyNames = busKey.GetSubKeyNames();
                         foreach (string deviceKeyName in deviceKeyNames)
                         {
                             if (_rexEnumDevices.Match(deviceKeyName).Success)    //vid pid匹配
                             {
                                 RegistryKey deviceKey = busKey.OpenSubKey(deviceKeyName);
                                 string[] instanceNames = deviceKey.GetSubKeyNames();

                                 //设备惟一号，用于和COM口MAP在一起。
                                 foreach (string instanceName in instanceNames)
                                 {
                                     RegistryKey instanceKey = deviceKey.OpenSubKey(instanceName);
                                     RegistryKey parametersKey = instanceKey.OpenSubKey("Device Parameters");
                                     // GetValue returns null when PortName is absent, and that
                                     // null is still added to the list.
                                     if (parametersKey != null)
                                         comports.Add((string)parametersKey.GetValue("PortName"));
                                 }
                             }
                         }
                     }
                 }

             }
             catch (Exception)
             {
             }

             return comports;
         }        
}
}
