/*
 * Editor-time component that turns an inspector string into an encoded or decoded form and writes
 * the result to a timestamped text file under Application.dataPath. Encoding reverses the
 * characters, UTF-8 encodes them, gzips the bytes, prepends a 4-byte length of the uncompressed
 * bytes and Base64-encodes the whole. Decoding undoes those steps in the opposite order. A
 * separate static helper returns an HMAC-SHA1 of a string as Base64 or lowercase hex.
 */
using System;
using System.IO;
using System.Text;

using UnityEngine;

/// <summary>
/// ExecuteInEditMode lets Update run in the editor, so ticking a checkbox acts without entering
/// Play mode.
/// </summary>
[ExecuteInEditMode]
public class PocketRushEncryptionTools : MonoBehaviour
{
    [Header("Input")]
	public string encryptedString;
	public string decrytpedString;
	[Header("Execute")]
	public bool decrypt;
	public bool encrypt;

	void Update()
	{
		DateTime current = System.DateTime.Now;
		// Parts are not zero-padded, so 9:05:03 becomes "9-5-3".
		var time = current.Year + "-" + current.Month + "-" + current.Day + "_" + current.Hour + "-" + current.Minute + "-" + current.Second;

		if ( encrypt )
		{
			// The flag is cleared first, so a failed attempt is not repeated on the next Update.
			encrypt = false;

			if ( !string.IsNullOrEmpty(decrytpedString) )
			{
				try
				{
					File.WriteAllText(Application.dataPath + "/PR_encrypted_" + time + ".txt", CompressString(decrytpedString));

					Debug.Log("[Pocket Rush Encryption Tools] - Successfully encrypted specified string.");
				}
				catch
				{
					Debug.Log("[Pocket Rush Encryption Tools] - Could not encrypt specified string.");
				}
			}
			else
			{
				Debug.Log("[Pocket Rush Encryption Tools] - Specified string is null or empty.");
			}
		}

		if ( decrypt )
		{
			decrypt = false;

			if ( !string.IsNullOrEmpty(encryptedString ) )
			{
				try
				{
					// Malformed Base64 input throws here and is only logged by the catch below.
					File.WriteAllText(Application.dataPath + "/PR_decrypted_" + time + ".txt", DecompressString(encryptedString));

					Debug.Log("[Pocket Rush Encryption Tools] - Successfully decrypted specified string.");
				}
				catch
				{
					Debug.Log("[Pocket Rush Encryption Tools] - Could not decrypt specified string.");
				}
			}
			else
			{
				Debug.Log("[Pocket Rush Encryption Tools] - Specified string is null or empty.");
			}
		}
	}

	public static string CompressString( string text )
	{
		char[] charArray = text.ToCharArray();
		Array.Reverse(charArray);
		text = new string(charArray);

		byte[] buffer = Encoding.UTF8.GetBytes(text);
		MemoryStream ms = new MemoryStream();

		// leaveOpen is true so ms stays readable after disposing the gzip stream, which flushes
		// the compressed bytes.
		using ( Unity.IO.Compression.GZipStream zip = new Unity.IO.Compression.GZipStream(ms, Unity.IO.Compression.CompressionMode.Compress, true) )
		{
			zip.Write(buffer, 0, buffer.Length);
		}

		ms.Position = 0;

		byte[] compressed = new byte[ms.Length];

		ms.Read(compressed, 0, compressed.Length);

		byte[] final = new byte[compressed.Length + 4];

		Buffer.BlockCopy(compressed, 0, final, 4, compressed.Length);
		// The header holds the UTF-8 byte count before compression, so "abc" stores 3.
		Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, final, 0, 4);

		return Convert.ToBase64String(final);
	}

	public static string DecompressString(string compressedText)
	{
		byte[] gZipBuffer = Convert.FromBase64String(compressedText);
		
		using ( MemoryStream s = new MemoryStream() )
		{
			// The stored length sizes the output buffer; the gzip data starts at offset 4.
			int dataLength = BitConverter.ToInt32(gZipBuffer, 0);

			s.Write(gZipBuffer, 4, gZipBuffer.Length - 4);
			
			var buffer = new byte[dataLength];
			
			s.Position = 0;

			using ( Unity.IO.Compression.GZipStream zip = new Unity.IO.Compression.GZipStream(s, Unity.IO.Compression.CompressionMode.Decompress) )
			{
				zip.Read(buffer, 0, buffer.Length);
			}
			
			var decompressString = Encoding.UTF8.GetString(buffer);

			char[] charArray = decompressString.ToCharArray();
			Array.Reverse(charArray);

			return new string(charArray);
		}
	}

	public static string GenerateHMACSHA1( string data, string key, bool toBase64 )
	{
		ASCIIEncoding encoder = new ASCIIEncoding();
  		// Both key and data are turned into bytes with ASCII encoding.
  		byte[] keyByte = encoder.GetBytes( key );

  		System.Security.Cryptography.HMACSHA1 hmacsha1 = new System.Security.Cryptography.HMACSHA1( keyByte );

  		byte[] messageBytes = encoder.GetBytes( data );
  		byte[] hashmessage = hmacsha1.ComputeHash( messageBytes );

  		if ( toBase64 )
  		{
  			return Convert.ToBase64String( hashmessage );
  		}
  		else
  		{
  			string hex = string.Empty;

  			for ( int i = 0; i < hashmessage.Length; i++ )
  			{
  				// Each byte gives two hex digits, so a 20-byte hash yields 40 characters.
  				hex += hashmessage[i].ToString("X2");
  			}

  			return hex.ToLower();
  		}
	}

	private void CopyTo( Stream src, Stream dest )
	{
		// Copies in 4096-byte chunks until Read returns 0.
		byte[] bytes = new byte[ 4096 ];
		
		int count;
		
		while ( ( count = src.Read( bytes, 0, bytes.Length ) ) != 0 )
		{
			dest.Write( bytes, 0, count );
		}
	}
}
