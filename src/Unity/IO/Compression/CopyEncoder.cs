namespace Unity.IO.Compression
{
    using System;

    // non compressed blocks -> BFINAL : 1 = last  BTYPE : 00 = non-compressed type
    internal class CopyEncoder
    {
        /// <summary>
        /// Reserves one byte for the header bits rounded up to a byte boundary, plus four bytes for
        /// LEN and NLEN.
        /// </summary>
        private const int PaddingSize = 5;
        private const int MaxUncompressedBlockSize = 65536;   // 64K, the same as regular deflate.

        public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal)
        {
            int count = 0;
            if (input != null)
            {
                // Figure out the next count and stuff it into the output buffer.
                count = Math.Min(input.Count, output.FreeBytes - PaddingSize - output.BitsInBuffer);
                if (count > MaxUncompressedBlockSize - PaddingSize)
                {
                    // Caps the count at 65531 so that it always fits in the 16-bit LEN field.
                    count = MaxUncompressedBlockSize - PaddingSize;
                }
            }

            if (isFinal)
            {
                // A value of 3 sets BFINAL to 1 with BTYPE 00, and a value of 0 marks a stored
                // block that is not the last.
                output.WriteBits(3, 1);
            }
            else
            {
                output.WriteBits(3, 0);
            }
            // Stored data must start on a byte boundary, so pending bits are flushed before LEN.
            output.FlushBits();

            // With null input the count is 0, which writes an empty block.
            WriteLenNLen((ushort)count, output);

            // Copy the bytes.
            if (input != null && count > 0)
            {
                output.WriteBytes(input.Buffer, input.StartIndex, count);
                input.ConsumeBytes(count);
            }
        }

        //
        // Writes length, and the one's complement of length, to the output in little-endian.
        //
        private void WriteLenNLen(ushort len, OutputBuffer output)
        {
            output.WriteUInt16(len);

            // We do this as a convenient way to get the one's complement
            ushort ilen = (ushort)~len;
            output.WriteUInt16(ilen);
        }
    }
}
