// Stand-in for the game's backend: the users, their login and save sync (POST /1/login).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

class User
{
	public int Id;
	public string IdFb = "", AccessToken = "", FirstName = "", LastName = "", Gender = "", Locale = "", Birthday = "", Email = "", Location = "";
	// progress, as the last login that was allowed to write sent it
	public int Level = 1, Points, Coins, LastTransaction;
	public string Custom = "", Timestamp = "0", Device = "";
	// tournament scores: km driven per UTC day; the three track times per tournament id
	public Dictionary<DateTime, double> DayScores = new Dictionary<DateTime, double>();
	public Dictionary<int, double[]> WeekScores = new Dictionary<int, double[]>();

	public string IdText { get { return Program.Text(Id); } }

	// The fields the lists show for another user.
	public JsonObject Profile()
	{
		return new JsonObject { ["id"] = IdText, ["id_fb"] = IdFb, ["fb_first_name"] = FirstName, ["fb_last_name"] = LastName,
			["fb_location"] = Location, ["level"] = Program.Text(Level) };
	}
}

static class Users
{
	static readonly List<User> all = new List<User>();

	public static IEnumerable<User> All { get { return all; } }

	public static User Find(string idLogin)
	{
		return all.Find(u => u.IdText == idLogin);
	}

	public static JsonObject Login(JsonObject request)
	{
		string idFb = Program.Str(request["id_fb"]) ?? "";
		string idLogin = Program.Str(request["id_login"]);

		// by Facebook id first, then by login id; else a new user
		User user = idFb != "" ? all.Find(u => u.IdFb == idFb) : null;
		if (user == null)
			user = Find(idLogin);
		bool isNew = user == null;
		if (isNew) {
			user = new User { Id = all.Count + 1 };
			all.Add(user);
		}
		if (idFb != "" && user.IdFb == "")
			user.IdFb = idFb;
		if (idFb != "" && user.IdFb == idFb && request.ContainsKey("fb_access_token")) {
			user.AccessToken = Program.Str(request["fb_access_token"]) ?? "";
			user.FirstName = Program.Str(request["fb_first_name"]) ?? "";
			user.LastName = Program.Str(request["fb_last_name"]) ?? "";
			user.Gender = Program.Str(request["fb_gender"]) ?? "";
			user.Locale = Program.Str(request["fb_locale"]) ?? "";
			user.Birthday = Program.Str(request["fb_birthday"]) ?? "";
			user.Email = Program.Str(request["fb_email"]) ?? "";
			user.Location = Program.Str(request["fb_location"]) ?? "";
		}

		// The sent progress is kept when the user is new, when the client asks to overwrite (reset), or
		// when it comes from the save the server last handed out; else another device wrote since, or
		// this one never synced with this user (no mark): external_sync lets the player choose.
		bool sameUser = idLogin == user.IdText;
		string sync = Program.Str(request["game_sync_timestamp"]);
		bool store = isNew || Program.Flag(request["request"]?["reset"]) || (sameUser && sync == user.Timestamp);
		if (store)
			Store(user, request);

		JsonObject data = new JsonObject {
			["id_login"] = user.IdText,
			["new_user"] = isNew,
			["external_sync"] = !store && sameUser,
			["id_last_transaction"] = user.LastTransaction,
			["login"] = new JsonObject { ["type"] = user.IdFb != "" ? "30" : "10", ["id_fb"] = user.IdFb,
				["fb_access_token"] = user.AccessToken, ["fb_first_name"] = user.FirstName, ["fb_last_name"] = user.LastName,
				["fb_gender"] = user.Gender, ["fb_locale"] = user.Locale, ["fb_birthday"] = user.Birthday, ["fb_email"] = user.Email },
			["device"] = new JsonObject { ["id_dev"] = user.Device },
			["progress"] = new JsonObject { ["level"] = Program.Text(user.Level), ["coins"] = Program.Text(user.Coins),
				["points"] = Program.Text(user.Points), ["custom"] = user.Custom, ["timestamp"] = user.Timestamp }
		};
		return Program.Ok(data);
	}

	static void Store(User user, JsonObject request)
	{
		user.Level = (int) Program.Num(request["game_level"], user.Level);
		user.Points = (int) Program.Num(request["game_points"], user.Points);
		user.Coins = (int) Program.Num(request["game_coins"], user.Coins);
		user.Custom = Program.Str(request["game_custom"]) ?? user.Custom;
		user.Device = Program.Str(request["id_dev"]) ?? user.Device;
		// a new sync mark on every write, never the same twice
		user.Timestamp = Program.Text(Math.Max(Program.Now, long.Parse(user.Timestamp) + 1));

		// the last transaction seen (game_coins already holds their amounts)
		JsonArray transactions = request["game_coin_transactions"] as JsonArray;
		if (transactions != null) {
			foreach (JsonNode t in transactions)
				user.LastTransaction = Math.Max(user.LastTransaction, (int) Program.Num(t?["id_transaction"]));
		}

		// tournament scores: the day of its timestamp, the tournament week of its timestamp
		if (request["day_score_timestamp"] != null)
			user.DayScores[Program.Day((long) Program.Num(request["day_score_timestamp"]))] = Program.Round3(Program.Num(request["day_score"]));
		if (request["week_score_timestamp"] != null) {
			double[] times = new double[3];
			for (int i = 0; i < 3; i++)
				times[i] = Program.Round3(Program.Num(request["week_score_" + (i + 1)]));
			user.WeekScores[Tournaments.IdAt((long) Program.Num(request["week_score_timestamp"]))] = times;
		}
	}
}
