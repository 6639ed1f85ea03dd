// Stand-in for the game's backend: the friendships between players (POST /1/friends).
using System.Collections.Generic;
using System.Text.Json.Nodes;

static class Friends
{
	// A link asked by From to To: 0 waiting, 1 accepted, -2 refused.
	class Link
	{
		public User From, To;
		public int State;
	}

	static readonly List<Link> links = new List<Link>();

	public static JsonObject Handle(JsonObject request)
	{
		User user = Users.Find(Program.Str(request["id_login"]));
		if (user == null)
			return Program.Fail(404, "unknown id_login");
		string cmd = Program.Str(request["cmd"]);
		if (cmd == null)
			return List(user);

		User other = Users.Find(Program.Str(request["id_friend"]));
		if (other == null || other == user)
			return Program.Fail(404, "unknown friend");
		Link link = links.Find(l => (l.From == user && l.To == other) || (l.From == other && l.To == user));
		switch (cmd) {
		case "request":
			if (link != null && link.State == -2) {
				links.Remove(link);
				link = null;
			}
			if (link == null)
				links.Add(new Link { From = user, To = other });
			else if (link.State == 0 && link.To == user)
				link.State = 1;	// both asked: friends
			break;
		case "accept":
			if (link == null || link.State != 0 || link.To != user)
				return Program.Fail(409, "no friend request to accept");
			link.State = 1;
			break;
		case "decline":
			if (link == null || link.State != 0)
				return Program.Fail(409, "no friend request to decline");
			if (link.To == user)
				link.State = -2;
			else
				links.Remove(link);	// the asker takes the request back
			break;
		case "delete":
			links.Remove(link);
			break;
		default:
			return Program.Fail(400, "unknown cmd " + cmd);
		}
		return Program.Ok(new JsonObject());
	}

	// Each link as the user sees it: "1" friends, "0" asked by the other, "-1" asked by the user, "-2" refused.
	static JsonObject List(User user)
	{
		JsonArray friends = new JsonArray();
		foreach (Link l in links) {
			if (l.From != user && (l.To != user || l.State == -2))
				continue;
			JsonObject row = (l.From == user ? l.To : l.From).Profile();
			row["friendship_type"] = "1";
			row["friendship_status"] = l.State == 0 ? (l.From == user ? "-1" : "0") : Program.Text(l.State);
			friends.Add(row);
		}
		return Program.Ok(new JsonObject { ["friends"] = friends });
	}
}
