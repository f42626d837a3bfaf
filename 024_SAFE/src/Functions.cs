/*
 * Static helpers: FourCC packing, a raw copy between two memory addresses, and a byte-sequence
 * search inside a bounded window of an array.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(false)]
public class Functions
{
    // winmm's mmioStringToFOURCCA in managed code: the first four characters, blank-padded, low byte first.
    public static int mmioStringToFOURCC(string sz, int uFlags)
    {
        int fourcc = 0;
        // Packs from the last character down, so sz[0] ends in the low byte: "XVID" gives 'X' |
        // 'V'<<8 | 'I'<<16 | 'D'<<24, and "AB" is padded to "AB  ".
        for (int i = 3; i >= 0; i--)
            fourcc = (fourcc << 8) | (i < sz.Length ? (byte)sz[i] : (byte)' ');
        return fourcc;
    }

    // ntdll's memcpy in managed code.
    public static unsafe int memcpy(Int32 dst, Int32 src, Int32 count)
    {
        Buffer.MemoryCopy((void*)src, (void*)dst, count, count);
        return dst;
    }

    public static int ByteFind(byte[] array, byte[] needle, int startIndex, int count)
    {
        var needleLen = needle.Length;

        while (count >= needleLen)
        {
            // Only start positions where the whole needle still fits in the window are scanned,
            // and the index returned is absolute within array.
            var i = Array.IndexOf(array, needle[0], startIndex, count - needleLen + 1);

            if (i == -1)
                return -1;

            int j,k;
            for (j = 0, k = i; j < needleLen; j++)
                if (array[k] != needle[j])
                    break;
                else k++;

            if (j == needleLen)
                return i;

            count -= (i - startIndex) + 1;
            startIndex = i + 1;
        }
        return -1;
    }
}
