/*
 * Lists serial port names by reading the values under HKLM\Hardware\DEVICEMAP\SERIALCOMM through
 * raw advapi32 calls and keeping the COMn part of each value's data. The key is opened once, and
 * values are read by increasing index until the registry reports no more items. The finally block
 * closes the handle only if the open succeeded. Any exception inside the loop is swallowed and the
 * names gathered so far are returned, so a failure gives a short or empty array rather than an
 * error.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO.Ports;

namespace DaldeDor
{
    class Comstatic
    {
        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "RegCloseKey", CharSet = CharSet.Ansi, ExactSpelling = true)]
        static extern int RegCloseKey(IntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "RegOpenKeyA", CharSet = CharSet.Ansi, ExactSpelling = true)]
        static extern int RegOpenKey(IntPtr hKey, string lpSubKey, ref IntPtr phkResult);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "RegEnumValueA", CharSet = CharSet.Ansi, ExactSpelling = true)]
        static extern int RegEnumValue(IntPtr hKey, int dwIndex, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpValueName, ref int lpcbValueName, IntPtr lpReserved, IntPtr lpType, [MarshalAs(UnmanagedType.VBByRefStr)]ref string lpData, ref int lpcbData);

        public static string[] GetSerialPortNames()
      {
          List<string> thelist = new List<string>();

          int HKEY_LOCAL_MACHINE = unchecked((int)0x80000002);
          int ERROR_SUCCESS = 0;
          int ERROR_NO_MORE_ITEMS = 259;
          IntPtr hKey = IntPtr.Zero;
          // new IntPtr(int) sign-extends the predefined key to a pointer-sized handle, as Windows expects.
          int result = RegOpenKey(new IntPtr(HKEY_LOCAL_MACHINE), "Hardware\\DEVICEMAP\\SERIALCOMM", ref hKey);

          try
          {
              if (result == ERROR_SUCCESS)
              {
                  for (int index = 0; ; index++)
                  {
                      // Each pass gets fresh 255-character buffers, because RegEnumValue writes
                      // into them and overwrites the two size arguments with the lengths it
                      // actually returned.
                      string lpValueName = "".PadRight(255, ' ');
                      int lpcbValueName = 255;
                      int lpDataBufferSize = 255;
                      string lpData = "".PadRight(255, ' ');

                      // Only ERROR_NO_MORE_ITEMS stops the walk; any other return code falls
                      // through to the size check below.
                      if (RegEnumValue(hKey, index, ref lpValueName, ref lpcbValueName, IntPtr.Zero, IntPtr.Zero, ref lpData, ref lpDataBufferSize) != ERROR_NO_MORE_ITEMS)
                      {
                          // For string data the returned size counts the terminating null, so
                          // "COM12" comes back as 6. Dropping that last character leaves 5, and
                          // Substring yields "COM12".
                          if (lpDataBufferSize > 0)
                          {
                              // Remove the rubbish from the string...
                              if (lpData[lpDataBufferSize - 1] == '\0')
                                  lpDataBufferSize--;

                              string serName = lpData.Substring(0, lpDataBufferSize);

                              // Matches COM1 through COM999, and IgnoreCase also accepts
                              // lower-case names. Only the first match found in the data is kept.
                              const string pattern = @"COM[1-9][0-9]{0,2}";

                              if (System.Text.RegularExpressions.Regex.IsMatch(serName, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                              {
                                  serName = System.Text.RegularExpressions.Regex.Match(serName, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Value;
                                  serName = serName.Trim("()".ToCharArray());
                                  thelist.Add(serName);
                              }
                          }
                      }
                      else
                      {
                          // No more keys...
                          break;
                      }
                  }
              }
          }
          catch (Exception)
          {
          }

          finally
          {
              if (result == ERROR_SUCCESS)
                  RegCloseKey(hKey);
          }
          return thelist.ToArray();
      }

    }
}
