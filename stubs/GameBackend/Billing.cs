// Stand-in for the billing service's receipt validator (POST /product/IAP/validator_google.php):
// every receipt is not paid, unless a test marked it paid first (POST /test/paid, the receipt as the body).
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

static class Billing
{
	// The key PurchaseManager checks the answer with (a placeholder there, the same here).
	const string Key = "ANDROID_VALIDATION_KEY_PLACEHOLDER";
	static readonly HashSet<string> paid = new HashSet<string>();

	public static void MarkPaid(string receipt)
	{
		paid.Add(receipt);
	}

	// The answer, and in hmac its HMAC-SHA1 (ASCII key and text, lowercase hex) for the HMAC header.
	public static string Validate(string body, out string hmac)
	{
		string receipt = null;
		try {
			receipt = Program.Str(JsonNode.Parse(body)?["receipt"]);
		} catch (JsonException) {
		}
		bool ok = receipt != null && paid.Contains(receipt);
		System.Console.WriteLine("validator_google: receipt " + (ok ? "paid" : "not paid"));
		string answer = ok ? "{\"status\":\"OK\"}" : "{\"status\":\"NOT_PAID\"}";
		hmac = System.Convert.ToHexString(HMACSHA1.HashData(Encoding.ASCII.GetBytes(Key), Encoding.ASCII.GetBytes(answer))).ToLowerInvariant();
		return answer;
	}
}
