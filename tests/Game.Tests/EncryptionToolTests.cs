// The editor tool that encodes ghost strings: what it encrypts into a file, it decrypts back.
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs in the InProcess collection with the booted game that the constructor receives.
/// </summary>
[Collection("InProcess")]
public class EncryptionToolTests
{
	public EncryptionToolTests(InProcessGame booted)
	{
	}

	/// <summary>
	/// Fails unless exactly one file with that prefix is in Application.dataPath, which is why the
	/// test deletes earlier outputs first.
	/// </summary>
	static string WrittenFile(string prefix)
	{
		string[] files = Directory.GetFiles(Application.dataPath, prefix + "*.txt");
		Assert.Single(files);
		return File.ReadAllText(files[0]);
	}

	[Fact]
	public void EncryptedTextDecryptsBack()
	{
		foreach (string old in Directory.GetFiles(Application.dataPath, "PR_*crypted_*.txt"))
			File.Delete(old);
		string ghost = "0.02;12.5,0.3,-4.75;12.9,0.3,-4.1;àé";
		PocketRushEncryptionTools tool = new GameObject("EncryptionTools").AddComponent<PocketRushEncryptionTools>();

		tool.decrytpedString = ghost;
		tool.encrypt = true;
		// One frame lets the tool act on the encrypt flag and write its PR_encrypted_ file.
		Player.Frame();
		string encrypted = WrittenFile("PR_encrypted_");
		Assert.NotEqual(ghost, encrypted);

		tool.encryptedString = encrypted;
		tool.decrypt = true;
		Player.Frame();
		Assert.Equal(ghost, WrittenFile("PR_decrypted_"));
		Object.Destroy(tool.gameObject);
	}
}
