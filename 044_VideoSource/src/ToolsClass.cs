using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace VideoSource
{
    /// <summary>
    /// Byte, bit, address and file helpers. Multi-byte values are big-endian, as in the stream
    /// formats they read and write; IP addresses as integers are in network byte order.
    /// </summary>
    public static class ToolsClass
    {
        #region Bits and bytes

        /// <summary>
        /// Reads count bits, most significant first, starting bitOffset bits after byteOffset, and
        /// moves bitOffset past them.
        /// </summary>
        public static double ReadBits(byte[] buffer, int byteOffset, ref int bitOffset, int count)
        {
            double value = 0;
            for (int i = 0; i < count; i++, bitOffset++)
            {
                int index = byteOffset + (bitOffset >> 3);
                if (index >= buffer.Length)
                    throw new WrongDataException("buffer", "ReadBits");
                value = value * 2 + ((buffer[index] >> (7 - (bitOffset & 7))) & 1);
            }
            return value;
        }

        /// <summary>
        /// Unsigned Exp-Golomb code ue(v): leading zero bits, a one, then as many bits again.
        /// </summary>
        public static double Exp_Golomb_Coded_Value(byte[] buffer, int byteOffset, ref int bitOffset)
        {
            int leadingZeroBits = 0;
            while (ReadBits(buffer, byteOffset, ref bitOffset, 1) == 0)
                leadingZeroBits++;
            return Math.Pow(2, leadingZeroBits) - 1 + ReadBits(buffer, byteOffset, ref bitOffset, leadingZeroBits);
        }

        /// <summary>
        /// Signed Exp-Golomb code se(v): code k gives (-1)^(k+1) * ceil(k/2), so 1, 2, 3, 4 give 1, -1, 2, -2.
        /// </summary>
        public static double Exp_Golomb_Coded_Sign_Value(byte[] buffer, int byteOffset, ref int bitOffset)
        {
            double k = Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
            return k % 2 == 1 ? (k + 1) / 2 : -(k / 2);
        }

        public static long ReadBytes(byte[] buffer, int count)
        {
            int offset = 0;
            return ReadBytes(buffer, ref offset, count);
        }

        /// <summary>
        /// Reads a big-endian value of count bytes and moves offset past it.
        /// </summary>
        public static long ReadBytes(byte[] buffer, ref int offset, int count)
        {
            long value = 0;
            for (int i = 0; i < count; i++)
                value = (value << 8) | buffer[offset++];
            return value;
        }

        public static void WriteBytes(long value, byte[] buffer, int count)
        {
            int offset = 0;
            WriteBytes(value, buffer, ref offset, count);
        }

        /// <summary>
        /// Writes the low count bytes of value big-endian and moves offset past them.
        /// </summary>
        public static void WriteBytes(long value, byte[] buffer, ref int offset, int count)
        {
            for (int i = count - 1; i >= 0; i--)
                buffer[offset++] = (byte)(value >> (8 * i));
        }

        /// <summary>
        /// Index of the first occurrence of pattern within count bytes from offset, or -1.
        /// </summary>
        public static int Find(byte[] buffer, byte[] pattern, int offset, int count)
        {
            int end = Math.Min(buffer.Length, offset + count) - pattern.Length;
            for (int i = Math.Max(offset, 0); i <= end; i++)
                if (Compare(buffer, pattern, i))
                    return i;
            return -1;
        }

        /// <summary>
        /// True when buffer holds pattern at offset.
        /// </summary>
        public static bool Compare(byte[] buffer, byte[] pattern, int offset)
        {
            if (buffer == null || pattern == null || offset + pattern.Length > buffer.Length)
                return false;
            for (int i = 0; i < pattern.Length; i++)
                if (buffer[offset + i] != pattern[i])
                    return false;
            return true;
        }

        public static unsafe void memcpy(IntPtr dest, IntPtr src, int count)
        {
            Buffer.MemoryCopy((void*)src, (void*)dest, count, count);
        }

        public static void memset(IntPtr dest, int value, int count)
        {
            for (int i = 0; i < count; i++)
                Marshal.WriteByte(dest, i, (byte)value);
        }

        public static byte[] StructToByte(object structure)
        {
            try
            {
                byte[] result = new byte[Marshal.SizeOf(structure)];
                GCHandle handle = GCHandle.Alloc(result, GCHandleType.Pinned);
                try
                {
                    Marshal.StructureToPtr(structure, handle.AddrOfPinnedObject(), false);
                }
                finally
                {
                    handle.Free();
                }
                return result;
            }
            catch (Exception ex)
            {
                throw new Struct2ByteException(ex);
            }
        }

        public static object ByteToStruct(byte[] bytes, Type type)
        {
            try
            {
                if (bytes.Length < Marshal.SizeOf(type))
                    throw new ArgumentException("bytes");
                GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                try
                {
                    return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), type);
                }
                finally
                {
                    handle.Free();
                }
            }
            catch (Exception ex)
            {
                throw new Byte2StructException(ex);
            }
        }

        /// <summary>
        /// FOURCC code of up to four characters, space padded; flag 0x10 (MMIO_TOUPPER) upper-cases them.
        /// </summary>
        public static int MmioStringToFOURCC(string sz, int uFlags = 0)
        {
            string code = ((uFlags & 0x10) != 0 ? sz.ToUpperInvariant() : sz).PadRight(4).Substring(0, 4);
            return code[0] | code[1] << 8 | code[2] << 16 | code[3] << 24;
        }

        #endregion

        #region Strings

        /// <summary>
        /// Decodes length bytes (all with -1) up to the first zero byte; null encoding is the
        /// system's default one.
        /// </summary>
        public static string ByteToStr(byte[] bytes, Encoding encoding = null, int length = -1)
        {
            if (bytes == null)
                return "";
            int count = length < 0 ? bytes.Length : Math.Min(length, bytes.Length);
            int zero = Array.IndexOf(bytes, (byte)0, 0, count);
            return (encoding ?? Encoding.Default).GetString(bytes, 0, zero < 0 ? count : zero);
        }

        public static byte[] StrToByte(string value)
        {
            return Encoding.Default.GetBytes(value ?? "");
        }

        public static byte[] HexRepresentation2Byte(string hex)
        {
            byte[] result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++)
                result[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return result;
        }

        public static string ByteToHexRepresentation(byte[] bytes)
        {
            return MacAddressToString(bytes, "");
        }

        /// <summary>
        /// Upper-case hex bytes joined by separator, e.g. 00-1A-2B-3C-4D-5E.
        /// </summary>
        public static string MacAddressToString(byte[] mac, string separator = "-")
        {
            return mac == null ? "" : string.Join(separator, mac.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Parses hex bytes written with or without ':' or '-' between them.
        /// </summary>
        public static byte[] StringToMacAddress(string mac)
        {
            return HexRepresentation2Byte(mac.Replace(":", "").Replace("-", "").Trim());
        }

        public static bool CompareMac(byte[] mac1, byte[] mac2)
        {
            return mac1 != null && mac2 != null && mac1.SequenceEqual(mac2);
        }

        /// <summary>
        /// A dotted address as an integer in network byte order; null or empty gives 0.
        /// </summary>
        public static uint IPtoInt(string ip)
        {
            if (string.IsNullOrEmpty(ip))
                return 0;
            IPAddress address;
            if (!IPAddress.TryParse(ip, out address) || address.GetAddressBytes().Length != 4)
                throw new WrongIPAddressException(ip);
            return BitConverter.ToUInt32(address.GetAddressBytes(), 0);
        }

        public static string IntToIP(long ip)
        {
            return new IPAddress(BitConverter.GetBytes((uint)ip)).ToString();
        }

        /// <summary>
        /// Pads each part of a dotted address to three digits, so that addresses sort as text;
        /// anything else is returned as given.
        /// </summary>
        public static string IPtoString(string ip)
        {
            IPAddress address;
            if (ip == null || !IPAddress.TryParse(ip, out address) || address.GetAddressBytes().Length != 4)
                return ip;
            return string.Join(".", address.GetAddressBytes().Select(b => b.ToString("000")));
        }

        /// <summary>
        /// Reads the camera's MAC address from the system ARP table; null when it is not there.
        /// </summary>
        public static byte[] GetMacByARP(string ip)
        {
            const string arpTable = "/proc/net/arp";
            if (!File.Exists(arpTable))
                return null;
            foreach (string line in File.ReadAllLines(arpTable).Skip(1))
            {
                string[] columns = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length > 3 && columns[0] == ip && columns[3] != "00:00:00:00:00:00")
                    return StringToMacAddress(columns[3]);
            }
            return null;
        }

        public static CamType String2CamType(string value)
        {
            CamType result;
            return Enum.TryParse(value, true, out result) ? result : CamType.unknown;
        }

        #endregion

        #region Files

        public static bool PathFileExists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// Free bytes of the drive or mount that holds dir.
        /// </summary>
        public static long GetDirFreeSpace(string dir)
        {
            long freeBytesAvailable, totalBytes, totalFreeBytes;
            GetDirFreeSpace(dir, out freeBytesAvailable, out totalBytes, out totalFreeBytes);
            return freeBytesAvailable;
        }

        /// <summary>
        /// Sizes in bytes of the drive or mount that holds dir: free to this user, total, and free.
        /// </summary>
        public static void GetDirFreeSpace(string dir, out long freeBytesAvailable, out long totalBytes, out long totalFreeBytes)
        {
            string path = Path.GetFullPath(dir);
            DriveInfo drive = DriveInfo.GetDrives()
                .Where(d => d.IsReady && path.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .FirstOrDefault();
            if (drive == null)
                throw new InvalidParametersFolderException(dir);
            freeBytesAvailable = drive.AvailableFreeSpace;
            totalBytes = drive.TotalSize;
            totalFreeBytes = drive.TotalFreeSpace;
        }

        /// <summary>
        /// True when both UNC paths name the same share on the same host, the host given by name
        /// or by address.
        /// </summary>
        public static bool NetworckPathIsEqualRoot(string path1, string path2)
        {
            string[] parts1 = path1.Replace('/', '\\').TrimStart('\\').Split('\\');
            string[] parts2 = path2.Replace('/', '\\').TrimStart('\\').Split('\\');
            if (!path1.StartsWith(@"\\") || !path2.StartsWith(@"\\") || parts1.Length < 2 || parts2.Length < 2
                || !string.Equals(parts1[1], parts2[1], StringComparison.OrdinalIgnoreCase))
                return false;
            if (string.Equals(parts1[0], parts2[0], StringComparison.OrdinalIgnoreCase))
                return true;
            try
            {
                return Dns.GetHostAddresses(parts1[0]).Intersect(Dns.GetHostAddresses(parts2[0])).Any();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the PDF at the path under the program folder with the system's viewer.
        /// </summary>
        public static void OpenPdfHelp(string relativePath)
        {
            string fileName = Application.StartupPath + relativePath.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(fileName))
            {
                MessageBox.Show(Messages.MSG_FileNotFound + " " + fileName, Messages.Notification);
                return;
            }
            try
            {
                Process.Start(fileName);
            }
            catch (Exception)
            {
                MessageBox.Show(string.Format(Messages.PdfReaderIsAbsent, Path.GetDirectoryName(fileName)), Messages.Notification);
            }
        }

        #endregion

        #region Windows

        public static IntPtr GetForegroundWindow()
        {
            Form form = Form.ActiveForm;
            return form != null ? form.Handle : IntPtr.Zero;
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            Form form = Control.FromHandle(hWnd) as Form;
            if (form == null)
                return false;
            form.Activate();
            return true;
        }

        public static Screen GetScreenFromIndex(int index)
        {
            Screen[] screens = Screen.AllScreens;
            return index >= 0 && index < screens.Length ? screens[index] : Screen.PrimaryScreen;
        }

        #endregion
    }
}
