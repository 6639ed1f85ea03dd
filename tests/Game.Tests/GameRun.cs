// Runs the game as the README's start command does: the host program, fed its commands on standard input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

public static class GameRun
{
	static readonly string folder = AppContext.BaseDirectory;

	// A new data folder: a player who has never started the game.
	public static string NewPlayer()
	{
		string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(data);
		return data;
	}

	// A data folder whose saved values say the player has been here before (tutorial done, age given).
	public static string ReturningPlayer(Dictionary<string, int> ints = null, Dictionary<string, string> strings = null)
	{
		string data = NewPlayer();
		Dictionary<string, int> savedInts = new Dictionary<string, int> { { "tutorial_firstTime", 1 } };
		Dictionary<string, string> savedStrings = new Dictionary<string, string> { { "user_age", "30" } };
		foreach (var pair in ints ?? new Dictionary<string, int>())
			savedInts[pair.Key] = pair.Value;
		foreach (var pair in strings ?? new Dictionary<string, string>())
			savedStrings[pair.Key] = pair.Value;
		var prefs = new { ints = savedInts, floats = new Dictionary<string, float>(), strings = savedStrings };
		File.WriteAllText(Path.Combine(data, "playerprefs.json"), JsonSerializer.Serialize(prefs));
		return data;
	}

	// Sets one saved value of a data folder between two runs; kind is "ints", "floats" or "strings".
	public static void SavePref(string data, string kind, string key, object value)
	{
		string file = Path.Combine(data, "playerprefs.json");
		JsonNode prefs = JsonNode.Parse(File.ReadAllText(file));
		prefs[kind][key] = JsonSerializer.SerializeToNode(value);
		File.WriteAllText(file, prefs.ToJsonString());
	}

	// The host's standard output for these commands (a quit is added). The run fails on an exception,
	// from a command or logged by the engine, unless its line holds one of the expected texts.
	public static string Run(string data, string commands, string server = null, params string[] expectedExceptions)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(folder, "Host.dll") + "\"")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false,
			WorkingDirectory = folder,
		};
		start.Environment["GAME_DATA"] = data;
		if (server != null)
			start.Environment["GAME_SERVER"] = server;
		else
			start.Environment.Remove("GAME_SERVER");
		using (Process host = Process.Start(start))
		{
			var error = host.StandardError.ReadToEndAsync();
			host.StandardInput.Write(commands.Replace("\r", "") + "\nquit\n");
			host.StandardInput.Close();
			string output = host.StandardOutput.ReadToEnd();
			if (!host.WaitForExit(120000))
				host.Kill();
			output += error.Result;
			foreach (Match thrown in Regex.Matches(output, @"^(Exception|Error): \w+Exception: .*$", RegexOptions.Multiline))
				Assert.True(expectedExceptions.Any(text => thrown.Value.Contains(text)), "Unexpected " + thrown.Value);
			return output;
		}
	}

	// GUIIntro's number of today (UTC), as slot_playDays holds it.
	public static int Today()
	{
		DateTime now = DateTime.UtcNow;
		return now.Year * 365 + now.DayOfYear;
	}

	// slot_playDays of a player who took today's free spin, so no shop opens over the menu: yesterday,
	// today and tomorrow, which holds for a run across midnight too.
	public static string SpinTaken()
	{
		int today = Today();
		return (today - 1) + "," + today + "," + (today + 1);
	}

	// Each text appears in the output after the one before it.
	public static void AssertInOrder(string output, params string[] texts)
	{
		int at = 0;
		foreach (string text in texts)
		{
			int found = output.IndexOf(text, at, StringComparison.Ordinal);
			Assert.True(found >= 0, "Missing, or out of order: " + text);
			at = found + text.Length;
		}
	}

	// The lines of a run that hold the text.
	public static List<string> Lines(string output, string text)
	{
		return output.Split('\n').Where(l => l.Contains(text)).Select(l => l.TrimEnd()).ToList();
	}
}
