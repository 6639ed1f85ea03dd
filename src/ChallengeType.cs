/// <summary>
/// The stakes of a challenge, numbered as the server counts them (BackendManager.GetChallengeValue:
/// 1 is 50 coins, 10 is 5,000,000). Constants rather than an enum: they are case labels of a switch
/// on a challenge's ObscuredInt type.
/// </summary>
public static class ChallengeType
{
	public const int ChallengeCov = 1;
	public const int ChallengeCopper = 2;
	public const int ChallangeGold = 3;
	public const int ChallangeEmerald = 4;
	public const int ChallangeRuby = 5;
	public const int ChallangeSapphire = 6;
	public const int ChallangeAmethyst = 7;
	public const int ChallangeTourmaine = 8;
	public const int ChallangeTitanium = 9;
	public const int ChallangeOnyx = 10;
}
