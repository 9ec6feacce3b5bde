/*
 * Computes an MD5 digest entirely in managed code. GetHashString turns the string into UTF-8 bytes
 * and hands them to GetHash, which pads the message and reads it as 64-byte blocks of 16
 * little-endian words. Each block is folded by TransformBlock into a four-word ABCDStruct state,
 * which is passed by reference so that one block's result seeds the next. The final state is
 * written out little-endian and formatted as hex. The shifts and sines tables are built once, when
 * the class is first used.
 */
using System;
using System.Text;

/// <summary>
/// MD5 (RFC 1321) computed here, since the phone has no MD5 class; the running state is an
/// ABCDStruct.
/// </summary>
public static class MD5Core
{
    /// <summary>
    /// Four rotation amounts per round of 16 steps, picked by (i / 16) * 4 + i % 4; step 17, for
    /// example, uses shifts[5] = 9.
    /// </summary>
    private static readonly int[] shifts = { 7, 12, 17, 22, 5, 9, 14, 20, 4, 11, 16, 23, 6, 10, 15, 21 };
    private static readonly UInt32[] sines = CreateSines();

    /// <summary>
    /// Upper-case hex digest (32 characters) of the string's UTF-8 bytes, e.g. "abc" gives
    /// 900150983CD24FB0D6963F7D28E17F72.
    /// </summary>
    public static string GetHashString(string input)
    {
        byte[] hash = GetHash(Encoding.UTF8.GetBytes(input));
        StringBuilder sb = new StringBuilder(32);
        foreach (byte b in hash)
            sb.Append(b.ToString("X2"));
        return sb.ToString();
    }

    private static UInt32[] CreateSines()
    {
        // T[i] = floor(abs(sin(i + 1)) * 2^32)
        UInt32[] t = new UInt32[64];
        for (int i = 0; i < 64; i++)
            t[i] = (UInt32)(long)Math.Floor(Math.Abs(Math.Sin(i + 1)) * 4294967296.0);
        return t;
    }

    private static byte[] GetHash(byte[] input)
    {
        ABCDStruct abcd;
        abcd.A = 0x67452301;
        abcd.B = 0xefcdab89;
        abcd.C = 0x98badcfe;
        abcd.D = 0x10325476;

        // Padding: one 0x80 byte, zeros up to 56 mod 64, then the length in bits, low byte first.
        int paddedLength = ((input.Length + 8) / 64 + 1) * 64;
        // Worked sizes: 0 bytes give 64, 55 bytes give 64 (0x80 at 55, length at 56..63), 56 bytes
        // give 128, because the 0x80 byte and the 8-byte length no longer fit in one block.
        byte[] message = new byte[paddedLength];
        Buffer.BlockCopy(input, 0, message, 0, input.Length);
        // The new array is zero-filled, so only the marker and the length need writing.
        message[input.Length] = 0x80;
        ulong bitLength = (ulong)input.Length * 8;
        for (int i = 0; i < 8; i++)
            message[paddedLength - 8 + i] = (byte)(bitLength >> (8 * i));

        UInt32[] x = new UInt32[16];
        for (int block = 0; block < paddedLength; block += 64)
        {
            for (int i = 0; i < 16; i++)
                x[i] = GetWord(message, block + i * 4);
            // x is overwritten in full for each block, so reusing it is harmless.
            TransformBlock(ref abcd, x);
        }

        byte[] hash = new byte[16];
        PutWord(hash, 0, abcd.A);
        PutWord(hash, 4, abcd.B);
        PutWord(hash, 8, abcd.C);
        PutWord(hash, 12, abcd.D);
        return hash;
    }

    private static void TransformBlock(ref ABCDStruct abcd, UInt32[] x)
    {
        UInt32 a = abcd.A, b = abcd.B, c = abcd.C, d = abcd.D;
        for (int i = 0; i < 64; i++)
        {
            UInt32 f;
            int g;
            // g picks the message word for this step; at i = 17 it is (85 + 1) % 16 = 6.
            if (i < 16) { f = (b & c) | (~b & d); g = i; }
            else if (i < 32) { f = (d & b) | (~d & c); g = (5 * i + 1) % 16; }
            else if (i < 48) { f = b ^ c ^ d; g = (3 * i + 5) % 16; }
            else { f = c ^ (b | ~d); g = (7 * i) % 16; }

            UInt32 temp = d;
            d = c;
            c = b;
            // The uint additions wrap modulo 2^32 in the default unchecked context, which this
            // arithmetic relies on.
            b = b + RotateLeft(a + f + sines[i] + x[g], shifts[(i / 16) * 4 + i % 4]);
            a = temp;
        }
        // The block's input state is added back in, so the result depends on every block in order.
        abcd.A += a;
        abcd.B += b;
        abcd.C += c;
        abcd.D += d;
    }

    private static UInt32 RotateLeft(UInt32 value, int bits)
    {
        // bits is always between 4 and 23, so neither shift is 0 or 32.
        return (value << bits) | (value >> (32 - bits));
    }

    private static UInt32 GetWord(byte[] bytes, int offset)
    {
        return (UInt32)(bytes[offset] | bytes[offset + 1] << 8 | bytes[offset + 2] << 16 | bytes[offset + 3] << 24);
    }

    private static void PutWord(byte[] bytes, int offset, UInt32 value)
    {
        bytes[offset] = (byte)value;
        bytes[offset + 1] = (byte)(value >> 8);
        bytes[offset + 2] = (byte)(value >> 16);
        bytes[offset + 3] = (byte)(value >> 24);
    }
}
