using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace General_agreement_Analysis
{
   public class AgreementDataprocessing
    {
       public delegate void DataChangeDelegate(AgreementObj data);
       public event DataChangeDelegate DataChange;
       private int datalength = 4;
       private byte dataStartByte = 0xD5;
       private byte dataEndByte = 0x0D;
       private List<byte> inputbuffer = new List<byte>();

       
       /// <summary>
       /// Appends the incoming bytes and parses at once, so every complete frame already buffered
       /// raises DataChange before this returns.
       /// </summary>
       public void addData(byte[] data)
        {
            inputbuffer.AddRange(data);

            dataprocessing();
        }

        /// <summary>
        /// Frame: 0xD5, a type byte, a length field, payload, then 0x0D. Type 1 uses a 2-byte
        /// length (total = length + 5); type 2 uses a 4-byte length (total = length + 7).
        /// </summary>
        private void dataprocessing()
        {
            // Nothing is parsed until at least 7 bytes are buffered, even for a type-1 frame that
            // may be shorter.
            if (inputbuffer.Count >= 7)                               //有数据并且不少于7个字节
            {
                if (inputbuffer[0] == dataStartByte)                 
                {

                    if (inputbuffer[1] == 1)
                    {
                        // Bytes are swapped so BitConverter on a little-endian host reads the
                        // field high byte first; for example 00 03 gives 3, so the frame is 8
                        // bytes.
                        byte[] datalengthBytes = new byte[] { inputbuffer[3], inputbuffer[2] };
                        int datalengthint16 = BitConverter.ToInt16(datalengthBytes, 0);
                        datalength = datalengthint16 + 5;
                    }
                    else if (inputbuffer[1] == 2)
                    {
                        byte[] datalengthBytes = new byte[4] { 0, 0, 0, 0 };
                        for (int i = 0; i < datalengthBytes.Length; i++)
                        {
                            // The 4 length bytes are copied in reverse, so the field is read
                            // high byte first, as in the type-1 branch.
                            datalengthBytes[i] = inputbuffer[5 - i];
                        }
                        int datalengthint32 = BitConverter.ToInt32(datalengthBytes, 0);
                        datalength = datalengthint32 + 7;
                    }
                    else
                    {
                        datalength = 0;
                    }

                    int minlength = inputbuffer[1] == 2 ? 7 : 5;
                    // A negative or too-small length, or an unknown type byte, can never be
                    // framed, so the whole buffer is dropped to resynchronise.
                    if (datalength > 0 && datalength >= minlength)
                    {
                        // If the frame is incomplete, the bytes stay buffered until a later
                        // addData supplies the rest.
                        if (inputbuffer.Count >= datalength)
                        {
                            // If the byte where 0x0D should be is something else, all but that
                            // last byte are dropped. That byte is kept as a possible new start,
                            // and scanning resumes at once.
                            if (inputbuffer[datalength - 1] != dataEndByte)     //因为循环的问题导致错误
                            {
                                inputbuffer.RemoveRange(0, datalength - 1);
                                dataprocessing();
                                return;
                            }
                            //校验成功;
                            byte[] temp = new byte[datalength];
                            inputbuffer.CopyTo(0, temp, 0, datalength);
                            // The frame is removed before the event fires, so a handler that calls
                            // addData again never sees these bytes a second time.
                            inputbuffer.RemoveRange(0, datalength);
                            AgreementObj data = new AgreementObj(temp);
                            if (DataChange != null)
                                DataChange(data);
                            //通知数据解析类处理数据;  将回传的内容回传出去;
                            dataprocessing();
                        }
                    }
                    else
                    {
                        inputbuffer.Clear();
                    }
                }
                else
                {
                    // Discards leading noise up to the next 0xD5, then parses the frame there.
                    while (inputbuffer.Count > 0 && inputbuffer[0] != dataStartByte)
                    {
                        inputbuffer.RemoveAt(0);
                    }
                    dataprocessing();
                }
            }
        }

        #region 结构体和枚举的注释
       /// <summary>
       /// Returns the [Description] text of an enum value, or its ToString() when it has no
       /// attribute. A value with no named member has no field, so its number string is returned.
       /// </summary>
       public string GetEnumDesc(object e)
       {
           FieldInfo EnumInfo = e.GetType().GetField(e.ToString());       
           if (EnumInfo == null)
           {
               return e.ToString();
           }
           DescriptionAttribute[] EnumAttributes = (DescriptionAttribute[])EnumInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
           if (EnumAttributes.Length > 0)
           {
               return EnumAttributes[0].Description;
           }
           return e.ToString();
       } 
        #endregion
    }
}
