// Stand-in for the game's backend: the game configuration (POST /1/gameData), the weekly and daily
// tournaments (POST /1/tournaments) and the per-track leaderboards (POST /1/leaderboards).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

static class Tournaments
{
	// The schedule: one tournament a week, Monday to Sunday (UTC), from the week of Epoch on. Its id
	// is its 1-based place in the list, so the list only grows and each week keeps its id.
	static readonly DateTime Epoch = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	// title, color, tracks, palettes of the weeks in turn (taken from GenerateGameDataJSON)
	static readonly (string, int, string[], int[])[] weeks = {
		("Opening show", 1, new[] { "107", "207", "308" }, new[] { 3, 3, 3 }),
		("Country sport", 12, new[] { "106", "204", "309" }, new[] { 2, 2, 2 }),
		("Out of the blue", 6, new[] { "103", "203", "305" }, new[] { 4, 4, 4 }),
		("Dark rider", 10, new[] { "202", "303", "305" }, new[] { 3, 3, 3 }),
		("Northern lights", 12, new[] { "109", "205", "306" }, new[] { 2, 2, 2 }),
		("Orange sun", 2, new[] { "205", "210", "310" }, new[] { 3, 3, 3 }),
	};
	static readonly int[] weeklyPrizes = { 150, 120, 100, 89, 85, 81, 77, 73, 69, 65, 61, 57, 53, 49, 45, 41, 37, 33, 29, 25 };
	static readonly int[] dailyPrizes = { 15, 12, 10, 8, 8, 8, 7, 7, 7, 6, 6, 6, 5, 5, 4, 4, 3, 3, 2, 2 };

	// track scores as sent: (user, track, seconds, timestamp, custom)
	static readonly List<(User user, int track, double score, long time, string custom)> scores = new List<(User, int, double, long, string)>();

	// The id of the tournament whose week holds that time.
	public static int IdAt(long unix)
	{
		return (int) Math.Floor((Program.Day(unix) - Epoch).TotalDays / 7) + 1;
	}

	static DateTime Start(int id) { return Epoch.AddDays(7 * (id - 1)); }

	static JsonArray Ints(IEnumerable<int> values) { return new JsonArray(values.Select(v => (JsonNode) v).ToArray()); }

	public static JsonObject GameData()
	{
		JsonArray list = new JsonArray();
		for (int id = 1; id <= IdAt(Program.Now); id++) {
			var (title, color, tracks, palettes) = weeks[(id - 1) % weeks.Length];
			list.Add(new JsonObject { ["title"] = title, ["color"] = color,
				["start_date"] = Start(id).ToString("yyyyMMdd", CultureInfo.InvariantCulture),
				["end_date"] = Start(id).AddDays(6).ToString("yyyyMMdd", CultureInfo.InvariantCulture),
				["tracks"] = new JsonArray(tracks.Select(t => (JsonNode) t).ToArray()), ["palettes"] = Ints(palettes) });
		}
		JsonObject config = new JsonObject {
			["energy_resistance"] = 5,
			["net_version"] = 0,
			["diff_beginner"] = 1,
			["diff_main"] = 0,
			["fuel"] = new JsonObject { ["max"] = 10, ["tanks_for_pack"] = 10, ["reload_time"] = 840 },
			["interstitial"] = new JsonArray(Ints(new[] { 10, 5, 3, 2, 1 }), Ints(new[] { 5, 4, 2, 1 }), Ints(new[] { 3, 2, 1 }), Ints(new[] { 2, 2, 1 }), Ints(new[] { 1 })),
			["tournaments"] = list,
			["prizes"] = new JsonObject { ["weekly"] = Ints(weeklyPrizes), ["daily"] = Ints(dailyPrizes) }
		};
		// the configuration travels as a string (the client URL-unescapes, then decodes it)
		return Program.Ok(new JsonObject { ["gameData"] = Program.Json(config) });
	}

	// The day ranking (most km first) and the week ranking (least total time first, all three tracks raced).
	static List<User> DayRanking(DateTime day)
	{
		return Users.All.Where(u => u.DayScores.ContainsKey(day)).OrderByDescending(u => u.DayScores[day]).ThenBy(u => u.Id).ToList();
	}

	static List<User> WeekRanking(int id)
	{
		return Users.All.Where(u => u.WeekScores.ContainsKey(id) && u.WeekScores[id].All(t => t > 0))
			.OrderBy(u => u.WeekScores[id].Sum()).ThenBy(u => u.Id).ToList();
	}

	public static JsonObject Results(JsonObject request)
	{
		User user = Users.Find(Program.Str(request["id_login"]));
		if (user == null)
			return Program.Fail(404, "unknown id_login");
		DateTime today = Program.Day(Program.Now);
		int week = IdAt(Program.Now);

		if (request["current"] == null) {
			// previous results: yesterday and last week
			DateTime yesterday = today.AddDays(-1);
			return Program.Ok(new JsonObject {
				["week_result"] = new JsonArray(WeekRanking(week - 1).Take(20).Select(u => (JsonNode) new JsonObject {
					["id"] = u.IdText, ["week_score"] = Program.F3(u.WeekScores[week - 1].Sum()) }).ToArray()),
				["day_result"] = new JsonArray(DayRanking(yesterday).Take(20).Select(u => (JsonNode) new JsonObject {
					["id"] = u.IdText, ["day_score"] = Program.F3(u.DayScores[yesterday]) }).ToArray())
			});
		}

		List<User> day = DayRanking(today), weekly = WeekRanking(week);
		return Program.Ok(new JsonObject {
			["day_position"] = day.IndexOf(user) + 1,
			["day_leaderboard"] = new JsonArray(day.Take(20).Select(u => (JsonNode) new JsonObject {
				["id"] = u.IdText, ["day_score"] = Program.F3(u.DayScores[today]) }).ToArray()),
			["week_position"] = weekly.IndexOf(user) + 1,
			["week_leaderboard"] = new JsonArray(weekly.Take(20).Select(u => {
				JsonObject row = u.Profile();
				for (int i = 0; i < 3; i++)
					row["week_score_" + (i + 1)] = Program.F3(u.WeekScores[week][i]);
				// the player's save file: the client takes the leader's ghosts from it
				row["custom"] = u.Custom;
				return (JsonNode) row;
			}).ToArray())
		});
	}

	public static JsonObject Leaderboard(JsonObject request)
	{
		int track = (int) Program.Num(request["id_leaderboard"]);
		User user = Users.Find(Program.Str(request["id_login"]));

		// a submit carries the score's custom and timestamp; a query asks for a size
		if (request["size"] == null) {
			if (user == null)
				return Program.Fail(404, "unknown id_login");
			scores.Add((user, track, Program.Round3(Program.Num(request["score"])), (long) Program.Num(request["timestamp"], Program.Now),
				Program.Str(request["custom"]) ?? ""));
			return new JsonObject { ["errors"] = new JsonArray() };
		}

		// each user's best time on the track (of this tournament week with period "week"), best first
		long from = Program.Str(request["period"]) == "week" ? new DateTimeOffset(Start(IdAt(Program.Now))).ToUnixTimeSeconds() : long.MinValue;
		var rows = scores.Where(s => s.track == track && s.time >= from).GroupBy(s => s.user)
			.Select(g => g.OrderBy(s => s.score).ThenBy(s => s.time).First()).OrderBy(s => s.score).ThenBy(s => s.time).ToList();
		int size = (int) Program.Num(request["size"], 10);
		int first = (int) Program.Num(request["offset"]);
		if (request["score"] != null) {
			// around a time: the rows where that time would stand, in the middle
			int place = rows.Count(s => s.score < Program.Num(request["score"]));
			first = Math.Max(0, Math.Min(place - size / 2, rows.Count - size));
		}
		JsonArray data = new JsonArray();
		for (int i = first; i >= 0 && i < rows.Count && i < first + size; i++) {
			JsonObject row = rows[i].user.Profile();
			row["score"] = Program.F3(rows[i].score);
			row["position"] = i + 1;
			row["custom"] = rows[i].custom;
			data.Add(row);
		}
		return Program.Ok(data);
	}
}
