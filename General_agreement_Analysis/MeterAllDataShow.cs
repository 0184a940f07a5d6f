/*
 * Decodes one measurement record: a 4-byte float, a decimals byte, and, for records of 8 bytes or
 * more, the function, unit and extra marks. The decimals byte either selects a fixed display text
 * or sets how many decimals ShowValue gets. Before formatting, the value is moved half a shown
 * digit toward zero, so formatting drops the extra digits instead of rounding them up.
 */
using System;

namespace General_agreement_Analysis
{
    public class MeterAllDataShow
    {
        private float value;                    //数值
        public float Value
        {
            get { return value; }
        }

        private string showvalue;               //显示字符串
        public string ShowValue
        {
            get { return showvalue; }
        }

        private int pointCount;
        public int PointCount
        {
            get { return pointCount; }
        }

        private Enum_FunMark funMark;
        public Enum_FunMark FunMark
        {
            get { return funMark; }
        }

        private Enum_Unit unitMark;
        public Enum_Unit UnitMark
        {
            get { return unitMark; }
        }

        private Enum_OtherMark otherMark;
        public Enum_OtherMark OtherMark
        {
            get { return otherMark; }
        }

        /// <summary>
        /// Needs at least 5 bytes. The float is read from bytes 0–3 in the host's byte order.
        /// </summary>
        public MeterAllDataShow(byte[] bytes, Enum_CMD cmd)
        {
            value = BitConverter.ToSingle(bytes, 0);
            pointCount = bytes[4];

            string oString = "0.";
            // Codes 0xF0, 0xF1, 0xFF, 0xE0 and 0xE1 replace the number with fixed text, while
            // Value still holds the float.
            if (pointCount == 0xF0)
            {
                showvalue = "-OL";
            }
            else if (pointCount == 0xF1)
            {
                showvalue = "+OL";
            }
            else if (pointCount == 0xFF)
            {
                showvalue = "OL";
            }
            else if (pointCount == 0xE0)
            {
                showvalue = "";
            }
            else if (pointCount == 0xE1)
            {
                showvalue = "----";
            }
            else
            {
                if (pointCount == 0)
                {
                    oString = "0";
                    // With no decimals, 0.5 is moved toward zero before ToString rounds; for
                    // example 12.7 becomes 12.2 and is shown as "12", and -12.3 is shown as "-12".
                    showvalue = (value > 0 ? value - 0.5 : value < 0 ? value + 0.5 : value).ToString(oString);
                }
                else
                {
                    // Builds a custom format with pointCount zeros after the point, for example
                    // "0.000" for 3. ToString prints it with the current culture's decimal
                    // separator.
                    for (int i = 0; i < pointCount; i++)
                    {
                        oString = oString + "0";
                    }

                    // Appending 5 gives half of the last shown digit, for example "0.005" for 2
                    // decimals. The point is swapped for the culture's separator because
                    // float.Parse reads the current culture, and otherwise "0.005" might not be
                    // read as 0.005.
                    string tempString = oString + "5";
                    System.Globalization.NumberFormatInfo numInfo = System.Globalization.CultureInfo.CurrentCulture.NumberFormat;
                    tempString = tempString.Replace(".", numInfo.NumberDecimalSeparator);
                    float x = float.Parse(tempString);

                    // Half of the last shown digit is moved toward zero before ToString rounds.
                    // For 2 decimals, 1.237 − 0.005 = 1.232 shows as "1.23", and −1.237 + 0.005
                    // shows as "-1.23". Zero is not moved, so it shows as "0.00".
                    if (value > 0)
                    {
                        showvalue = (value - x).ToString(oString);
                    }
                    else if (value < 0)
                    {
                        showvalue = (value + x).ToString(oString);
                    }
                    else
                    {
                        showvalue = value.ToString(oString);
                    }
                }
            }

            // LogGroupData records and any record under 8 bytes stop here, which leaves the three
            // marks at None.
            if (cmd == Enum_CMD.LogGroupData || bytes.Length < 8)           //记录组独有数据最后三位不解析
            {
                return;
            }
            funMark = (Enum_FunMark)bytes[5];
            unitMark = (Enum_Unit)bytes[6];
            otherMark = (Enum_OtherMark)bytes[7];
        }
    }
}
