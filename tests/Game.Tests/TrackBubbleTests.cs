// The track bubble's lock, on the tracks the booted game built (SceneryTrackList): a track opens once
// the track before it has stars (all sceneries bought open: SceneryTests).
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

[Collection("InProcess")]
public class TrackBubbleTests
{
	public TrackBubbleTests(InProcessGame booted)
	{
		foreach (string key in new[] { "trk_101_stars", "trk_201_stars", "scn_all_unlocked" })
			ObscuredPrefs.SetInt(key, 0);
	}

	static ITEMTrack Track(string id)
	{
		return GameManager.Instance.availableTracks.Find(t => (string)t.trackID == id);
	}

	[Fact]
	public void ATrackIsLockedUntilTheTrackBeforeHasStars()
	{
		ITEMTrack first = Track("101"), second = Track("102");
		first.PrepareBubble();
		second.PrepareBubble();
		Assert.False(first.locked);
		Assert.True(second.locked);
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), second.bubbleBG.color);

		// A tap on the locked bubble selects nothing.
		GameManager.Instance.selectedTrack = first;
		second.SelectThis();
		Assert.Same(first, GameManager.Instance.selectedTrack);

		ObscuredPrefs.SetInt("trk_101_stars", 1);
		second.PrepareBubble();
		Assert.False(second.locked);
		Assert.Equal(Color.white, second.bubbleBG.color);
	}
}
