// Stand-in for the Unity.IO.Compression port of .NET's GZip: hands the work on to System.IO.Compression.
using System;
using System.IO;

namespace Unity.IO.Compression
{
	public enum CompressionMode
	{
		Decompress = 0,
		Compress = 1
	}

	public class GZipStream : Stream
	{
		readonly System.IO.Compression.GZipStream inner;

		public GZipStream(Stream stream, CompressionMode mode) : this(stream, mode, false) { }

		public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen)
		{
			inner = new System.IO.Compression.GZipStream(stream, mode == CompressionMode.Compress ? System.IO.Compression.CompressionMode.Compress : System.IO.Compression.CompressionMode.Decompress, leaveOpen);
		}

		// As the port does, a read fills the whole count unless the data ends first.
		public override int Read(byte[] array, int offset, int count)
		{
			int total = 0, read;
			while (total < count && (read = inner.Read(array, offset + total, count - total)) > 0)
				total += read;
			return total;
		}

		public override void Write(byte[] array, int offset, int count) { inner.Write(array, offset, count); }

		public override bool CanRead { get { return inner.CanRead; } }
		public override bool CanWrite { get { return inner.CanWrite; } }
		public override bool CanSeek { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override void Flush() { inner.Flush(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }

		// Disposing writes the gzip trailer (and closes the stream unless leaveOpen).
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
