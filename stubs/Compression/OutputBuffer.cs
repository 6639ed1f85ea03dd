// Stand-in for the Unity.IO.Compression port of .NET's GZip: writes bytes and deflate bits (least
// significant bit first) into a buffer.
using System;

namespace Unity.IO.Compression
{
	public class OutputBuffer
	{
		byte[] buffer;
		int end;        // bytes written
		uint bitBuf;    // pending bits, the first written in the lowest place
		int bitCount;

		// Starts writing at the beginning of output.
		public void UpdateBuffer(byte[] output)
		{
			buffer = output;
			end = 0;
		}

		public int BytesWritten { get { return end; } }

		public int FreeBytes { get { return buffer.Length - end; } }

		// Room in bytes that the pending bits take once flushed (counted as the port counts it).
		public int BitsInBuffer { get { return bitCount / 8 + 1; } }

		public void WriteBits(int n, uint bits)
		{
			bitBuf |= bits << bitCount;
			bitCount += n;
			while (bitCount >= 8)
			{
				buffer[end++] = (byte)bitBuf;
				bitBuf >>= 8;
				bitCount -= 8;
			}
		}

		// Pads the pending bits to a whole byte and writes it.
		public void FlushBits()
		{
			if (bitCount > 0)
				buffer[end++] = (byte)bitBuf;
			bitBuf = 0;
			bitCount = 0;
		}

		public void WriteBytes(byte[] byteArray, int offset, int count)
		{
			if (bitCount == 0)
			{
				Array.Copy(byteArray, offset, buffer, end, count);
				end += count;
			}
			else
			{
				for (int i = 0; i < count; i++)
					WriteBits(8, byteArray[offset + i]);
			}
		}

		// Little-endian, after the pending bits.
		public void WriteUInt16(ushort value)
		{
			WriteBits(16, value);
		}
	}
}
