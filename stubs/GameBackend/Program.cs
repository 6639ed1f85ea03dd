// Stand-in for the game's servers on one local HTTP server: the backend (/1/...), the version check
// (/product/checkver.php) and the log sink (/app_log.php); the receipt validator is in Billing.cs.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

static class Program
{
	// BackendManager.psk and LogManager's salt: placeholders in the client, the same values here.
	const string Psk = "YOUR_BACKEND_PSK";
	const string LogSalt = "LOG_AUTH_SALT_PLACEHOLDER";

	static readonly JsonSerializerOptions plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
	static readonly JsonArray logs = new JsonArray();

	static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8080;
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("GameBackend listening on http://127.0.0.1:" + port + "/");

		// One request at a time: the state needs no locks.
		while (true) {
			HttpListenerContext context = listener.GetContext();
			try {
				Serve(context);
			} catch (Exception e) {
				Console.WriteLine("GameBackend: " + context.Request.Url.AbsolutePath + " failed: " + e);
				try { Reply(context, 500, Json(Fail(500, "server error")), null); } catch { }
			}
		}
	}

	static void Serve(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		byte[] body;
		using (MemoryStream stream = new MemoryStream()) {
			request.InputStream.CopyTo(stream);
			body = stream.ToArray();
		}
		string text = Encoding.UTF8.GetString(body);
		string path = request.Url.AbsolutePath;
		// the client sends Content-Encoding: gzip on a body that is not compressed: it is ignored
		bool signed = request.Headers["authToken"] == Sha1Hex(body, Psk + request.Headers["timestamp"]);

		switch (request.HttpMethod + " " + path) {
		case "GET /1/timestamp":
			Reply(context, new JsonObject { ["errors"] = new JsonArray(), ["timestamp"] = Now });
			return;
		case "GET /product/checkver.php":
			// the version the client runs is the latest: no update popup
			Reply(context, new JsonObject { ["status"] = "OK", ["data"] = new JsonObject {
				["DATA"] = "0", ["ONETIME"] = "1", ["VER"] = request.QueryString["v"] ?? "", ["STATUS"] = "0",
				["CANCEL"] = "1", ["OK"] = "0", ["TITLE"] = "", ["TXT"] = "", ["URL"] = "" } });
			return;
		case "POST /app_log.php":
			if (request.Headers["authToken"] != Sha1Hex(body, LogSalt + request.Headers["timestamp"])) {
				Console.WriteLine("app_log: refused, authToken does not match");
				Reply(context, Fail(401, "authToken does not match"));
				return;
			}
			logs.Add(text);
			Console.WriteLine("app_log: " + text);
			Reply(context, new JsonObject());
			return;
		// for a test: the logs received so far
		case "GET /test/logs":
			Reply(context, logs);
			return;
		case "POST /product/IAP/validator_google.php":
			string hmac;
			string answer = Billing.Validate(text, out hmac);
			Reply(context, 200, answer, hmac);
			return;
		// for a test: its receipt is paid
		case "POST /test/paid":
			Billing.MarkPaid(text);
			Reply(context, new JsonObject { ["status"] = "OK" });
			return;
		}

		if (request.HttpMethod != "POST" || !path.StartsWith("/1/")) {
			Reply(context, 404, Json(Fail(404, "no such path: " + path)), null);
			return;
		}
		JsonObject data = null;
		try {
			data = JsonNode.Parse(text) as JsonObject;
		} catch (JsonException) {
		}
		if (!signed) {
			Reply(context, Fail(401, "authToken does not match"));
		} else if (data == null) {
			Reply(context, Fail(400, "the body is not a JSON object"));
		} else switch (path) {
			case "/1/gameData": Reply(context, Tournaments.GameData()); break;
			case "/1/login": Reply(context, Users.Login(data)); break;
			case "/1/challenge": Reply(context, Challenges.Handle(data)); break;
			case "/1/tournaments": Reply(context, Tournaments.Results(data)); break;
			case "/1/leaderboards": Reply(context, Tournaments.Leaderboard(data)); break;
			case "/1/friends": Reply(context, Friends.Handle(data)); break;
			default: Reply(context, Fail(404, "no such path: " + path)); break;
		}
	}

	static void Reply(HttpListenerContext context, JsonNode answer)
	{
		Reply(context, 200, Json(answer), null);
	}

	static void Reply(HttpListenerContext context, int status, string answer, string hmac)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(answer);
		HttpListenerResponse response = context.Response;
		response.StatusCode = status;
		response.ContentType = "application/json; charset=utf-8";
		if (hmac != null)
			response.Headers.Add("HMAC", hmac);
		response.ContentLength64 = bytes.Length;
		response.OutputStream.Write(bytes, 0, bytes.Length);
		response.Close();
	}

	// SHA-1 of the raw body and the key + timestamp, lowercase hex, as BackendManager.GetSHA1String.
	static string Sha1Hex(byte[] body, string suffix)
	{
		byte[] tail = Encoding.UTF8.GetBytes(suffix);
		byte[] all = new byte[body.Length + tail.Length];
		Buffer.BlockCopy(body, 0, all, 0, body.Length);
		Buffer.BlockCopy(tail, 0, all, body.Length, tail.Length);
		return Convert.ToHexString(SHA1.HashData(all)).ToLowerInvariant();
	}

	// Shared by the backend parts

	public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

	public static DateTime Day(long unix) { return DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime.Date; }

	public static JsonObject Ok(JsonNode data)
	{
		return new JsonObject { ["errors"] = new JsonArray(), ["data"] = data };
	}

	public static JsonObject Fail(int code, string description)
	{
		return new JsonObject { ["errors"] = new JsonArray(new JsonObject { ["code"] = code, ["description"] = description }) };
	}

	// A value as text, whether it came as a JSON string, number or bool; null when absent.
	public static string Str(JsonNode node)
	{
		if (node == null)
			return null;
		JsonValue value = node as JsonValue;
		string s;
		return value != null && value.TryGetValue(out s) ? s : node.ToJsonString();
	}

	// A number, whether it came as a JSON number or as numeric text.
	public static double Num(JsonNode node, double otherwise = 0)
	{
		double d;
		JsonValue value = node as JsonValue;
		if (value != null && value.TryGetValue(out d))
			return d;
		return double.TryParse(Str(node), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : otherwise;
	}

	public static bool Flag(JsonNode node)
	{
		string s = Str(node);
		return s == "true" || s == "1";
	}

	// Request floats come with float artifacts (45.1230010986328): 3 decimals are kept.
	public static double Round3(double d) { return Math.Round(d, 3); }

	public static string F3(double d) { return d.ToString("F3", CultureInfo.InvariantCulture); }

	public static string Text(long n) { return n.ToString(CultureInfo.InvariantCulture); }

	public static string Json(JsonNode node) { return node.ToJsonString(plain); }
}
