/*
 * Connects a meter's serial port to the console. Bytes the port receives go to the parser,
 * ShowFrame prints each frame the parser raises, and Send turns each line of standard input into a
 * command frame for the port. Main subscribes all three events before InitPort and Open, so data
 * and status changes from the first connection already reach a handler. The three static objects
 * are shared by every method. An Insert status reopens the port through the same Open that Main
 * calls.
 */
using System;
using System.Reflection;
using General_agreement_Analysis;

namespace DaldeDor
{
    /// <summary>
    /// 启动程序：Silabser收到的数据交给AgreementDataprocessing解析并打印，标准输入的每一行是一条MeterCMD命令
    /// </summary>
    class Program
    {
        static Silabser silabser = new Silabser();
        static AgreementDataprocessing processing = new AgreementDataprocessing();
        static MeterCMD meterCmd = new MeterCMD();

        static void Main(string[] args)
        {
            silabser.DataChanged += new Silabser.SilabserChangedEventHandler(processing.addData);
            processing.DataChange += new AgreementDataprocessing.DataChangeDelegate(ShowFrame);
            silabser.DeviceStatusChanged += new Silabser.DeviceStatusChangedEventHandler(DeviceStatusChanged);

            //已经插着的实仪检测仪
            silabser.InitPort();
            Open();

            string line;
            // ReadLine gives null once standard input is closed, which ends the loop and closes
            // the device.
            while ((line = Console.ReadLine()) != null)
            {
                // Runs of spaces are dropped, so "GetloggroupCmd   5" gives two words, and a blank
                // line gives none, which Send ignores.
                Send(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            silabser.closeDev();
        }

        static void DeviceStatusChanged(Silabser.DeviceStatus status)
        {
            Console.WriteLine(status);
            // A PullOut is only printed; the port is reopened only when a device is inserted
            // again.
            if (status == Silabser.DeviceStatus.Insert)
            {
                Open();
            }
        }

        /// <summary>
        /// OpenDev opens ComList[0], whatever name it is given.
        /// </summary>
        static void Open()
        {
            silabser.OpenDev(null);
            Console.WriteLine(silabser.IsConnect ? "Connected on " + silabser.Port.PortName : "Not connected");
        }

        /// <summary>
        /// A MeterCMD property name sends that frame; GetloggroupCmd N and GetShutDown N send the
        /// frame built for N.
        /// </summary>
        static void Send(string[] words)
        {
            if (words.Length == 0)
            {
                return;
            }
            byte[] frame;
            short number;
            if (words[0] == "GetloggroupCmd" || words[0] == "GetShutDown")
            {
                // The number must fit a short, so "70000" or a missing argument prints the message
                // and sends nothing.
                if (words.Length < 2 || !short.TryParse(words[1], out number))
                {
                    Console.WriteLine(words[0] + " needs a number");
                    return;
                }
                frame = words[0] == "GetloggroupCmd" ? meterCmd.GetloggroupCmd(number) : meterCmd.GetShutDown(number);
            }
            else
            {
                // Only public properties are found, matched with exact case, so "getHOLD_short" or
                // "GetNothing" is reported as unknown.
                PropertyInfo property = typeof(MeterCMD).GetProperty(words[0]);
                if (property == null)
                {
                    Console.WriteLine("Unknown command: " + words[0]);
                    return;
                }
                frame = (byte[])property.GetValue(meterCmd, null);
                if (frame == null)
                {
                    Console.WriteLine(words[0] + " needs GetloggroupCmd N first");
                    return;
                }
            }
            // The connection is checked after the command is parsed, so mistyped commands are
            // reported even with no meter attached.
            if (!silabser.IsConnect)
            {
                Console.WriteLine("No meter connected");
                return;
            }
            silabser.sendCommand(frame);
            // ByteToHex writes each byte as two hex digits followed by a space, trailing space
            // included, as in "Sent D5 02 00 00 00 03 90 00 00 0D ".
            Console.WriteLine("Sent " + Silabser.ByteToHex(frame));
        }

        static void ShowFrame(AgreementObj data)
        {
            Console.WriteLine("CMD " + data.CMD);
            if (data.CMD == Enum_CMD.LogGroupAll)
            {
                Console.WriteLine("Log groups: " + data.LogGroupCount);
            }
            else if (data.CMD == Enum_CMD.LogGroupInfo)
            {
                LogGroupInformation info = data.LogInformation;
                Console.WriteLine("Start " + info.StartDate + ", sampling rate " + info.SamplingRate + " ms, count " + info.DataCount);
                foreach (LogDataType type in info.Type)
                {
                    Console.WriteLine("  " + processing.GetEnumDesc(type.LogMark) + " " + processing.GetEnumDesc(type.LogUnit) + ", alarms " + type.LogHighAlarm + " / " + type.LogLowAlarm);
                }
            }
            else
            {
                // Log-group data frames print only their readings; every other frame prints its
                // gear first.
                if (data.CMD != Enum_CMD.LogGroupData)
                {
                    Console.WriteLine("Gear " + data.Gear);
                }
                foreach (MeterAllDataShow reading in data.MeterDatalist)
                {
                    // GetEnumDesc gives the unit's description when it has one and its name
                    // otherwise, so Temp_C prints as °C.
                    Console.WriteLine("  " + reading.ShowValue + " " + processing.GetEnumDesc(reading.UnitMark));
                }
            }
        }
    }
}
