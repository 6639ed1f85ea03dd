// The game inside the test process: the host's first scene, loaded once, for the tests of rules that
// call the game's classes directly. Its tests run one at a time.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[CollectionDefinition("InProcess", DisableParallelization = true)]
public class InProcessCollection : ICollectionFixture<InProcessGame>
{
}

public class InProcessGame
{
	public InProcessGame()
	{
		string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(data);
		Environment.SetEnvironmentVariable("GAME_DATA", data);
		Environment.SetEnvironmentVariable("GAME_SERVER", null);
		FirstScene.Load();
		Player.Step(5);
	}
}
