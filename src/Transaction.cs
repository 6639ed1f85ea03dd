using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// A change of the player's cash made on the device. It waits in user_transactions until a login
/// reports it to the server (BackendManager.GetTransactions reads the pile back).
/// </summary>
public class Transaction
{
	/// <summary>
	/// Adds "idProvider,amount,idTransaction,timestamp" to the pile, entries joined by ';'. data is
	/// the store's id of a purchase, none ("0") for cash won or spent in the game. The id is the next
	/// one after the server's last (user_transactionsCount, which a login resets).
	/// </summary>
	public void Compile(string data, int amount)
	{
		int idTransaction = ObscuredPrefs.GetInt("user_transactionsCount");
		ObscuredPrefs.SetInt("user_transactionsCount", idTransaction + 1);

		string element = (string.IsNullOrEmpty(data) ? "0" : data) + "," + amount + "," + idTransaction + "," + TimeManager.Instance.GetTimestamp();
		string previousElements = ObscuredPrefs.GetString("user_transactions");

		if (previousElements == string.Empty)
			ObscuredPrefs.SetString("user_transactions", element);
		else
			ObscuredPrefs.SetString("user_transactions", previousElements + ";" + element);

		ObscuredPrefs.Save();

		GameManager.Instance.Log("Local transaction " + idTransaction + " of " + amount + " cash saved.");
	}
}
