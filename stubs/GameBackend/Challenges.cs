// Stand-in for the game's backend: the challenges between two players (POST /1/challenge).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

class Challenge
{
	public enum State { Open, Request, Ongoing, Finished, Refused, Retired, Expired }
	public const int Rounds = 3;

	public int Id, Type, Obstacle, Round = 1, Winner = -1;
	public State Phase;
	// index 0: player 1, who opened the challenge or sent the request; index 1: who joined or was asked
	public User[] Players = new User[2];
	public string[] Cars = { "100,101", "100,101" };
	public bool[] Hidden = new bool[2];
	public string[] Tracks = new string[Rounds];
	public double[,] Times = new double[Rounds, 2];
	public string[,] Ghosts = new string[Rounds, 2];
	public long Updated, Expires;

	public bool Running { get { return Phase == State.Open || Phase == State.Request || Phase == State.Ongoing; } }
}

static class Challenges
{
	// time left to race a turn before the challenge expires
	const long TurnTime = 3 * 86400;
	static readonly List<Challenge> all = new List<Challenge>();

	public static JsonObject Handle(JsonObject request)
	{
		User user = Users.Find(Program.Str(request["id_login"]));
		if (user == null)
			return Program.Fail(404, "unknown id_login");
		foreach (Challenge each in all)
			Expire(each);

		// no command field: the operation is told by the keys present
		if (Program.Str(request["cmd"]) == "search")
			return Search(user, request);
		if (request["id_opponent"] != null)
			return Direct(user, request);
		if (request["id_challenge"] == null)
			return List(user);

		Challenge c = all.Find(x => Program.Text(x.Id) == Program.Str(request["id_challenge"]));
		int me = c == null ? -1 : Array.IndexOf(c.Players, user);
		if (me < 0)
			return Program.Fail(404, "no such challenge for this user");
		if (Program.Flag(request["decline"]))
			Decline(c, me);
		else if (Program.Flag(request["hide"]))
			Hide(c, me);
		else if (request["round"] != null)
			Submit(c, me, request);
		else
			return Program.Fail(400, "unknown challenge operation");
		return new JsonObject { ["errors"] = new JsonArray() };
	}

	static JsonObject List(User user)
	{
		// open challenges of others, per stake
		JsonObject count = new JsonObject();
		for (int type = 1; type <= 10; type++)
			count[Program.Text(type)] = all.Count(c => c.Phase == Challenge.State.Open && !c.Hidden[0] && c.Type == type && c.Players[0] != user);
		JsonArray list = new JsonArray();
		foreach (Challenge c in all) {
			int me = Array.IndexOf(c.Players, user);
			if (me >= 0 && !c.Hidden[me])
				list.Add(ToJson(c, me));
		}
		return Program.Ok(new JsonObject { ["challenge_count"] = count, ["challenges"] = list });
	}

	// Joins an open challenge of that stake by another user (one already raced first), or opens one.
	static JsonObject Search(User user, JsonObject request)
	{
		int type = (int) Program.Num(request["type"], 3);
		Challenge c = all.Where(x => x.Phase == Challenge.State.Open && !x.Hidden[0] && x.Type == type && x.Players[0] != user)
			.OrderByDescending(x => x.Times[0, 0] > 0).ThenBy(x => x.Id).FirstOrDefault();
		if (c == null)
			c = Open(user, type, Challenge.State.Open);
		else
			c.Phase = Challenge.State.Ongoing;
		int me = Array.IndexOf(c.Players, user);
		if (me < 0) {
			me = 1;
			c.Players[1] = user;
			Touch(c);
		}
		c.Cars[me] = Program.Str(request["custom"]?["car_id"]) ?? c.Cars[me];
		return Program.Ok(new JsonObject { ["challenge"] = ToJson(c, me) });
	}

	// A request to a given user (friend challenge or rematch); the receiver accepts by racing round 1.
	static JsonObject Direct(User user, JsonObject request)
	{
		User other = Users.Find(Program.Str(request["id_opponent"]));
		if (other == null || other == user)
			return Program.Fail(404, "unknown opponent");
		Challenge c = Open(user, (int) Program.Num(request["type"], 3), Challenge.State.Request);
		c.Players[1] = other;
		c.Cars[0] = Program.Str(request["custom"]?["car_id"]) ?? c.Cars[0];
		return Program.Ok(new JsonObject { ["challenge"] = ToJson(c, 0) });
	}

	static Challenge Open(User user, int type, Challenge.State state)
	{
		Challenge c = new Challenge { Id = 1001 + all.Count, Type = type, Phase = state };
		c.Players[0] = user;
		c.Obstacle = c.Id % 4;
		for (int r = 0; r < Challenge.Rounds; r++) {
			c.Tracks[r] = Program.Text(101 + (c.Id * 7 + r * 3) % 10);
			c.Ghosts[r, 0] = c.Ghosts[r, 1] = "";
		}
		Touch(c);
		all.Add(c);
		return c;
	}

	// A round time; sent again (offline replay) or out of turn it changes nothing.
	static void Submit(Challenge c, int me, JsonObject request)
	{
		int r = (int) Program.Num(request["round"]) - 1;
		if (!c.Running || r != c.Round - 1 || c.Times[r, me] > 0)
			return;
		JsonNode custom = request["custom"];
		if (custom is JsonValue) {
			try { custom = JsonNode.Parse(Program.Str(custom)); } catch (JsonException) { custom = null; }
		}
		c.Times[r, me] = Math.Max(0.001, Program.Round3(Program.Num(custom?["time"])));
		c.Ghosts[r, me] = Program.Str(custom?["ghost_data"]) ?? "";
		string car = Program.Str(custom?["car_id"]);
		if (!string.IsNullOrEmpty(car))
			c.Cars[me] = car;
		if (c.Phase == Challenge.State.Request && me == 1)
			c.Phase = Challenge.State.Ongoing;
		Touch(c);

		if (c.Players[1] != null && c.Times[r, 0] > 0 && c.Times[r, 1] > 0) {
			int won0, won1;
			int leader = Leader(c, out won0, out won1);
			if (Math.Max(won0, won1) * 2 > Challenge.Rounds || c.Round == Challenge.Rounds) {
				c.Phase = Challenge.State.Finished;
				c.Winner = leader;
			} else {
				c.Round++;
			}
		}
	}

	// Who leads on the rounds both raced: more rounds won (lower time), then lower total time.
	static int Leader(Challenge c, out int won0, out int won1)
	{
		won0 = won1 = 0;
		double total0 = 0, total1 = 0;
		for (int r = 0; r < Challenge.Rounds; r++) {
			if (c.Times[r, 0] > 0 && c.Times[r, 1] > 0) {
				won0 += c.Times[r, 0] < c.Times[r, 1] ? 1 : 0;
				won1 += c.Times[r, 1] < c.Times[r, 0] ? 1 : 0;
				total0 += c.Times[r, 0];
				total1 += c.Times[r, 1];
			}
		}
		return won0 != won1 ? (won0 > won1 ? 0 : 1) : (total0 <= total1 ? 0 : 1);
	}

	static void Decline(Challenge c, int me)
	{
		if (!c.Running)
			return;
		if (c.Phase == Challenge.State.Open || (c.Phase == Challenge.State.Request && me == 0)) {
			// an own challenge nobody joined, or an own request: gone
			c.Hidden[0] = c.Hidden[1] = true;
		} else if (c.Phase == Challenge.State.Request) {
			c.Phase = Challenge.State.Refused;
			c.Hidden[1] = true;
		} else {
			// the other player wins
			c.Phase = Challenge.State.Retired;
			c.Winner = 1 - me;
		}
		Touch(c);
	}

	static void Hide(Challenge c, int me)
	{
		c.Hidden[me] = true;
		if (c.Phase == Challenge.State.Open)
			c.Hidden[1] = true;
	}

	// An ongoing challenge whose turn time ran out: who raced the round wins, else the leader.
	static void Expire(Challenge c)
	{
		if (c.Phase != Challenge.State.Ongoing || Program.Now <= c.Expires)
			return;
		int won0, won1;
		double mine = c.Times[c.Round - 1, 0], theirs = c.Times[c.Round - 1, 1];
		c.Winner = (mine > 0) != (theirs > 0) ? (mine > 0 ? 0 : 1) : Leader(c, out won0, out won1);
		c.Phase = Challenge.State.Expired;
	}

	static void Touch(Challenge c)
	{
		c.Updated = Program.Now;
		c.Expires = c.Updated + TurnTime;
	}

	// status and client_status as GetStatusFromCode reads them, for player me
	static (string, string) Status(Challenge c, int me)
	{
		string result = c.Winner == me ? "3" : "4";
		switch (c.Phase) {
		case Challenge.State.Request: return ("-2", me == 0 ? "2" : "1");
		case Challenge.State.Refused: return ("3", "3");
		case Challenge.State.Finished: return ("2", result);
		case Challenge.State.Retired: return ("4", result);
		case Challenge.State.Expired: return ("5", result);
		}
		if (c.Times[c.Round - 1, me] <= 0)
			return (c.Players[1] == null ? "-3" : "1", "1");
		return (c.Round == 1 ? "-1" : "1", "2");
	}

	static JsonObject ToJson(Challenge c, int me)
	{
		JsonArray rounds = new JsonArray();
		for (int r = 0; r < Challenge.Rounds; r++)
			rounds.Add(new JsonObject { ["id_track"] = c.Tracks[r], ["time_player_1"] = c.Times[r, 0], ["time_player_2"] = c.Times[r, 1],
				["ghost_data_player_1"] = c.Ghosts[r, 0], ["ghost_data_player_2"] = c.Ghosts[r, 1] });
		var (status, clientStatus) = Status(c, me);
		JsonObject json = new JsonObject {
			["id"] = Program.Text(c.Id),
			["id_login_player_1"] = c.Players[0].IdText,
			["id_login_player_2"] = c.Players[1]?.IdText,
			["id_login_system"] = "0",
			["type"] = Program.Text(c.Type),
			["current_round"] = Program.Text(c.Round),
			["max_rounds"] = Program.Text(Challenge.Rounds),
			["status"] = status,
			["client_status"] = clientStatus,
			["expires_at"] = Program.Text(c.Expires),
			["updated_at"] = Program.Text(c.Updated),
			// a string holding JSON, URL-escaped: the client URL-unescapes it and ghosts hold '+'
			["custom"] = Uri.EscapeDataString(Program.Json(new JsonObject { ["obstacle"] = c.Obstacle, ["rounds"] = rounds }))
		};
		User other = c.Players[1 - me];
		if (other != null)
			json["opponent"] = new JsonObject { ["first_name"] = other.FirstName, ["last_name"] = other.LastName, ["id_fb"] = other.IdFb,
				["level"] = other.Level, ["fb_location"] = other.Location, ["car_id"] = c.Cars[1 - me] };
		return json;
	}
}
