// The start: loads the first scene, runs its frames and passes taps to it, one command a line.
using System;

public static class Program
{
	public static int Main(string[] args)
	{
		FirstScene.Load();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			if (!Commands.Run(line.Trim()))
				break;
		}
		UnityEngine.Player.Quit();
		return 0;
	}
}
