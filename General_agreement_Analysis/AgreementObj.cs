/*
 * Turns one complete frame, already cut out by the framing code with its 0xD5 start and 0x0D end,
 * into typed fields. The AgreementObj constructor reads the command byte after the header and
 * branches four ways: a log-group count, a run of 5-byte log records, a log-group header passed to
 * LogGroupInformation, or a measurement block of fixed-size records passed to MeterAllDataShow.
 * LogGroupInformation then cuts its channel table into LogDataType objects. All parsing happens in
 * the constructors, and afterwards the objects only expose results, apart from the settable
 * DataTime.
 */
using System;
using System.Collections.Generic;

namespace General_agreement_Analysis
{
    /// <summary>
    /// Fields the chosen branch does not touch keep their defaults: zero, the None enum member, an
    /// empty MeterDatalist and a null LogInformation.
    /// </summary>
    public class AgreementObj
    {
        private Enum_CMD cmd;                       //命令
        public Enum_CMD CMD
        {
            get { return cmd; }
        }
        private Enum_Gear gear;                     //档位代码
        public Enum_Gear Gear { get { return gear; } }

        private byte showCount;
        public byte ShowCount
        {
            get { return showCount; }
        }

        private byte dataCount;
        public byte DataCount
        {
            get { return dataCount;  }
        }
        private byte dataSize;
        public byte DataSize
        {
            get { return dataSize; }
        }
        private Enum_GlobaMark globalMark;          //全局标志
        public Enum_GlobaMark GlobalMark { get { return globalMark; } }
        private byte userType;
        public byte UserType
        {
            get { return userType; }
        }

        /// <summary>
        /// Holds the same array the constructor received, with the header and end byte included; it
        /// is assigned, not copied.
        /// </summary>
        private byte[] mData;                                      //完整数据
        public byte[] MData
        {
            get { return mData; }
        }

        /// <summary>
        /// Only the LogGroupData branch and the measurement branch fill this list; it stays empty
        /// for every other command.
        /// </summary>
        private List<MeterAllDataShow> meterDatalist = new List<MeterAllDataShow>();
        public List<MeterAllDataShow> MeterDatalist
        {
            get { return meterDatalist; }
        }

        private int loggroupcount;
        public int LogGroupCount
        {
            get { return loggroupcount; }
        }

        /// <summary>
        /// The constructor never sets this, so it stays at default(DateTime) until a caller assigns
        /// it.
        /// </summary>
        private DateTime dt;
        public DateTime DataTime
        {
            get { return dt; }
            set { dt = value; }
        }
        private LogGroupInformation loginformation;
        public LogGroupInformation LogInformation { get { return loginformation; } }

        public AgreementObj(byte[] bytes)
        {
            mData = bytes;

            int offset = 0;
            // The header before the command byte is 4 bytes for type 1 (start, type, 2-byte
            // length) and 6 bytes for type 2 (start, type, 4-byte length). Any other type byte
            // leaves offset at 0, so the command is taken from byte 0.
            if (bytes[1] == 0x01)
            {
                offset = 4;
            }
            else if (bytes[1] == 0x02)
            {
                offset = 6;
            }

            cmd = (Enum_CMD)bytes[offset];

            if (cmd == Enum_CMD.LogGroupAll)         //记录组数量
            {
                // The count is read only when a byte follows the command; otherwise LogGroupCount
                // stays 0.
                if (offset + 1 < bytes.Length)
                {
                    loggroupcount = bytes[offset + 1];  //记录组组号
                }
            }
            else if (cmd == Enum_CMD.LogGroupData)  //记录组数据
            {
                List<byte> temp = new List<byte>();
                temp.AddRange(bytes);
                // Dropping 7 bytes removes a type-2 header plus the command byte, which leaves the
                // records followed by the end byte. With two records the frame is 18 bytes: 11
                // bytes remain, two 5-byte records are taken, and the loop stops at the lone 0x0D
                // because it needs more than 5 bytes left.
                temp.RemoveRange(0, Math.Min(7, temp.Count));

                //以协议中的数据args7为单位进行拆分数据包，再用数据包里面的个数进行拆分。得到每一组数据的Byte[](args7+1)

                while (temp.Count > 5)
                {
                    byte[] data = new byte[5];
                    temp.CopyTo(0, data, 0, data.Length);
                    // These records hold only the float and the decimals byte, so MeterAllDataShow
                    // leaves their marks at None for this command.
                    MeterAllDataShow meterpack = new MeterAllDataShow(data, cmd);
                    meterDatalist.Add(meterpack);

                    temp.RemoveRange(0, 5);
                }


            }
            else if (cmd == Enum_CMD.LogGroupInfo)   //记录组信息
            {
                // The copy starts at the command byte and stops before the end byte, so
                // LogGroupInformation sees the command at index 0.
                byte[] temp = new byte[bytes.Length - offset - 1];
                Array.Copy(bytes, offset, temp, 0, temp.Length);
                loginformation = new LogGroupInformation(temp);
            }
            else
            {
                // A frame that does not reach the global-mark byte at offset+5 keeps only its
                // command.
                if (bytes.Length <= offset + 5)
                {
                    return;
                }
                offset = offset + 1;
                gear = (Enum_Gear)bytes[offset];            //获取档位

                offset = offset + 1;
                showCount = bytes[offset];                //显示的个数:默认一个


                offset = offset + 1;
                dataCount = bytes[offset];           //数据只数

                offset = offset + 1;
                dataSize = bytes[offset];                   //每个数据长度;

                offset = offset + 1;
                //全局标识
                globalMark = (Enum_GlobaMark)bytes[offset];

                // The first record starts 8 bytes after the command. In a type-2 frame the command
                // is at 6, gear at 7, show count at 8, data count at 9, data size at 10, global
                // mark at 11, bytes 12–13 are skipped, and records begin at 14.
                offset = offset + 3;                          //跨过两个功能位。进入数据位

                for (int i = 0; i <= dataCount - 1; i++)
                {
                    int startIndex = offset + i * dataSize;
                    int endIndex = startIndex + dataSize;
                    // Record i spans dataSize bytes starting at offset + i*dataSize. Parsing
                    // stops, keeping the records already read, when the size is below the 5 bytes
                    // MeterAllDataShow reads or a record would run past the array. For example,
                    // dataSize 8 and dataCount 2 in a type-2 frame need indexes 14–29, so at least
                    // 30 bytes. A dataCount of 0 adds no records.
                    if (dataSize < 5 || endIndex > bytes.Length)
                    {
                        break;
                    }
                    byte[] data = new byte[dataSize];
                    Array.Copy(bytes, startIndex, data, 0, dataSize);
                    MeterAllDataShow meterpack = new MeterAllDataShow(data, cmd);
                    meterDatalist.Add(meterpack);
                }
            }
        }
    }

    /// <summary>
    /// Decodes the log-group header from the LogGroupInfo branch: a start time, a sampling rate, a
    /// record count, then a table of channel descriptions.
    /// </summary>
    public class LogGroupInformation
    {
        private DateTime startdate;
        public DateTime StartDate { get { return startdate; } }

        private int samplingrate;
        public int SamplingRate { get { return samplingrate; } }

        private int datacount;
        public int DataCount { get { return datacount; } }

        private byte typenumber;
        public byte TypeNumber { get { return typenumber; } }

        /// <summary>
        /// Size in bytes of each channel description; it is used to cut the table but is not
        /// exposed.
        /// </summary>
        private byte typelength;

        private List<LogDataType> typelist = new List<LogDataType>();
        public List<LogDataType> Type { get{return typelist;}}

        public LogGroupInformation(byte[] bytes)
        {
            try
            {
                // Index 0 holds the command byte, so the fields begin at 1. Multi-byte values are
                // read with BitConverter in the host's byte order, which puts the low byte first
                // on little-endian machines.
                int offset = 1;   //跨过起始位

                // The start is a count of seconds since the Unix epoch, passed to GetTime as text.
                int start = BitConverter.ToInt32(bytes, offset);              //UTC时间转字符串；
                startdate = this.GetTime(start.ToString());                   //UTC转本地时间
                offset = offset + 4;

                samplingrate = BitConverter.ToInt32(bytes, offset);           //采样率 毫秒
                offset = offset + 4;

                datacount = BitConverter.ToInt32(bytes, offset);             //记录有效数据个数
                // This skips the 4 count bytes and one more byte, so typenumber sits at index 14,
                // typelength at 15, and the descriptions start at 16.
                offset = offset + 5;                                          //跨过计数和分段标志位

                typenumber = bytes[offset];

                offset = offset + 1;
                typelength = bytes[offset];

                offset = offset + 1;
                int number = typenumber / typelength;                         //数据个数


                // There are typenumber descriptions of typelength bytes each, cut in order; two
                // 10-byte entries occupy indexes 16–35.
                for (int i = 0; i < typenumber; i++)
                {
                    byte[] data = new byte[typelength];
                    Array.Copy(bytes, offset, data, 0, typelength);
                    LogDataType type = new LogDataType(data);
                    typelist.Add(type);

                    offset = offset + typelength;
                }
            }
            catch (Exception E)
            {
                // When the array is too short, parsing ends here and the message goes to the
                // console. Values and list entries read before the failure are kept, and the rest
                // stay at their defaults.
                Console.Write(E.Message);
            }

        }

        /// <summary>
        /// Appending seven zeros multiplies the seconds by 10^7, giving 100 ns ticks; for example
        /// "60" becomes 600000000 ticks, which is 60 s. The UTC time is converted to local time
        /// with the offset at that date, so the result is local.
        /// </summary>
        private DateTime GetTime(string timeStamp)
        {
            DateTime dtStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long lTime = long.Parse(timeStamp + "0000000");    
            TimeSpan toNow = new TimeSpan(lTime);    
            return dtStart.Add(toNow).ToLocalTime();    
            
        }
    }

    /// <summary>
    /// One channel description: a function mark at byte 0, a unit at byte 1, and two floats for the
    /// high and low alarm at bytes 2–5 and 6–9.
    /// </summary>
    public class LogDataType
    {
        private Enum_FunMark funmark;
        public Enum_FunMark LogMark { get { return funmark; } }
        private Enum_Unit unit;
        public Enum_Unit LogUnit { get{return unit;} }

        private float highalarm;
        public float LogHighAlarm { get { return highalarm; } }
        private float lowalarm;
        public float LogLowAlarm { get { return lowalarm; } }


        public LogDataType(byte[] bytes)
        {
            // An array shorter than 10 bytes is skipped entirely, which leaves None marks and zero
            // alarms.
            if (bytes.Length >= 10)
            {
                this.funmark = (Enum_FunMark)bytes[0];
                this.unit = (Enum_Unit)bytes[1];
                highalarm = BitConverter.ToSingle(bytes, 2);
                lowalarm = BitConverter.ToSingle(bytes, 6);
            }
        }
    }
}
