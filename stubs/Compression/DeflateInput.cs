// Stand-in for the Unity.IO.Compression port of .NET's GZip: the bytes waiting to be deflated.
namespace Unity.IO.Compression
{
	public class DeflateInput
	{
		public byte[] Buffer { get; set; }
		public int Count { get; set; }
		public int StartIndex { get; set; }

		public void ConsumeBytes(int n)
		{
			StartIndex += n;
			Count -= n;
		}
	}
}
