/*
 * Supplies ready-made request frames for the meter in the same shape the framing code parses:
 * 0xD5, type 2, a 4-byte length written high byte first, the command byte, optional parameters,
 * and 0x0D. The length counts the command and its parameters. Bare commands carry 1 and make
 * 8-byte frames, and commands with two parameter bytes carry 3 and make 10-byte frames, which
 * matches the framing rule of length plus 7. Most getters build a new array on each call. The
 * log-group requests are kept in fields instead, and GetloggroupCmd must run before
 * ReadLogGroupInformation or ReadLogData return anything but null.
 */
using System;
using System.Text;

namespace General_agreement_Analysis
{
    public class MeterCMD
    {
        /// <summary>
        /// Each read builds a new array, so a caller may change the returned bytes without
        /// affecting later requests.
        /// </summary>
        public byte[] GetCurrentColor { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x01, 0xC2, 0x0D }; } }

        public byte[] GetStandardColor { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x01, 0xC1, 0x0D }; } }

        public byte[] GetReset { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x01, 0xBF, 0x0D }; } }

        public byte[] GetCalibration { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x01, 0xBD, 0x0D }; } }

        public byte[] GetInrush { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x01, 0xBC, 0x0D }; } }

        public byte[] GetRange { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x01, 0xBB, 0x0D }; } }                       //测量范围          

        /// <summary>
        /// Each _short and _long pair sends the same command, with parameter bytes 0x00 0x00 for
        /// _short and 0xFF 0xFF for _long.
        /// </summary>
        public byte[] GetMode_short { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xBA, 0x00, 0x00, 0x0D }; } }

        public byte[] GetMode_long { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xBA, 0xFF, 0xFF, 0x0D }; } }

        public byte[] GetDeviceName { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x01, 0xB9, 0x0D }; } }

        public byte[] GetPeakMaxMin_short { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xB8, 0x00, 0x00, 0x0D }; } }

        public byte[] GetPeakMaxMin_long { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xB8, 0xFF, 0xFF, 0x0D }; } }

        public byte[] GetMax_short { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xB6, 0x00, 0x00, 0x0D }; } }

        public byte[] GetMax_long { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xB6, 0xFF, 0xFF, 0x0D }; } }

        public byte[] GetFlashLight { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x01, 0xB7, 0x0D }; } }

        public byte[] GetStorageFull { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x01, 0xB5, 0x0D }; } }

        public byte[] GetClearData { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x01, 0xB3, 0x0D }; } }                     //清除命令码

        public byte[] GetBeepSet { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x01, 0xB4, 0x0D }; } }

        public byte[] GetDeviceSerialNumber { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x01, 0xAE, 0x0D }; } }

        public byte[] GetDeviceFirmwareVersion { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x01, 0xAF, 0x0D }; } }

        public byte[] GetSoundLight_RHFlow_short { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xAD, 0x00, 0x00, 0x0D }; } }

        public byte[] GetSoundLight_RHFlow_long { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xAD, 0xFF, 0xFF, 0x0D }; } }

        public byte[] GetFast_Slow_short { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xA6, 0x00, 0x00, 0x0D }; } }

        public byte[] GetFast_Slow_long { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xA6, 0xFF, 0xFF, 0x0D }; } }

        public byte[] GetDownButton_short { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xA5, 0x00, 0x00, 0x0D }; } }

        public byte[] GetDownButton_long { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xA5, 0xFF, 0xFF, 0x0D }; } }

        public byte[] GetUPButton_short { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xA4, 0x00, 0x00, 0x0D }; } }

        public byte[] GetUPButton_long { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xA4, 0xFF, 0xFF, 0x0D }; } }

        public byte[] GetBackLight_short { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xA3, 0x00, 0x00, 0x0D }; } }

        public byte[] GetBackLight_long { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xA3, 0xFF, 0xFF, 0x0D }; } }

        public byte[] GetVEL_TEMP_TYPE_K_short { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xA2, 0x00, 0x00, 0x0D }; } }

        public byte[] GetVEL_TEMP_TYPE_K_long { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xA2, 0xFF, 0xFF, 0x0D }; } }

        public byte[] GetMAXMIN_short { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0x91, 0x00, 0x00, 0x0D }; } }

        public byte[] GetMAXMIN_long { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0x91, 0xFF, 0xFF, 0x0D }; } }

        public byte[] GetHOLD_short { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0x90, 0x00, 0x00, 0x0D }; } }

        public byte[] GetHOLD_long { get { return new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0x90, 0xFF, 0xFF, 0x0D }; } }

        /// <summary>
        /// Unlike the getters above, this returns the same array on every read, so a change one
        /// caller makes is seen by the next.
        /// </summary>
        private byte[] readallloggroup = new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xB0, 0x00, 0x00, 0x0D };
        public byte[] ReadAllLogGroup { get { return readallloggroup; } }

        /// <summary>
        /// Stays null until GetloggroupCmd runs, and each call replaces it with a request for the
        /// new group.
        /// </summary>
        private byte[] readloggroupinformation;                                   //读组信息
        public byte[] ReadLogGroupInformation { get { return readloggroupinformation; } }

        /// <summary>
        /// Set in the same call as readloggroupinformation, so both requests always carry the same
        /// group number.
        /// </summary>
        private byte[] readlogdata;                                               //读组数据
        public byte[] ReadLogData { get { return readlogdata; } }

        /// <summary>
        /// Writes the group number into bytes 7 and 8 of both log-group requests and returns the
        /// header request; ReadLogData then holds the matching data request.
        /// </summary>
        public byte[] GetloggroupCmd(short group)
        {
            byte[] groupbytes = BitConverter.GetBytes(group);

            readloggroupinformation = new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xB1, 0x00, 0x00, 0x0D };
            // GetBytes uses the host's byte order, so on a little-endian host index 1 is the high
            // byte and the group goes out high byte first. For example, group 258 (0x0102) gives
            // 0x01 and then 0x02.
            readloggroupinformation[7] = groupbytes[1];
            readloggroupinformation[8] = groupbytes[0];

            readlogdata = new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xB2, 0x00, 0x00, 0x0D };
            readlogdata[7] = groupbytes[1];
            readlogdata[8] = groupbytes[0];

            return readloggroupinformation;
        }

        /// <summary>
        /// Builds the 0xA7 request with a seconds value in bytes 7 and 8.
        /// </summary>
        public byte[] GetShutDown(short second)
        {
            byte[] secondbytes = BitConverter.GetBytes(second);
            byte[] temp = new byte[] { 0xD5, 0x02, 0x00, 0x00, 0x00, 0x03, 0xA7, 0x00, 0x00, 0x0D };
            // Index 0 is written first, so on a little-endian host the low byte leads, the reverse
            // of GetloggroupCmd. For example, 300 (0x012C) gives 0x2C and then 0x01.
            temp[7] = secondbytes[0];
            temp[8] = secondbytes[1];

            return temp;
        }
    }
}
