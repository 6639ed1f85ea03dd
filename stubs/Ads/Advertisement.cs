// Stand-in for Unity Ads (UnityEngine.Advertisements): an ad service with no ad to show.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed = 0,
		Finished = 2
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool isSupported { get { return true; } }

		public static void Initialize(string gameId, bool testMode)
		{
			Debug.Log("Unity Ads: initialized for game " + gameId + " (no ads here).");
		}

		/// <summary>
		/// Always false here; Unity Ads gives true once the placement's ad loads.
		/// </summary>
		public static bool IsReady(string placementId)
		{
			return false;
		}

		public static void Show(string placementId, ShowOptions showOptions)
		{
			if (showOptions != null && showOptions.resultCallback != null)
				showOptions.resultCallback(ShowResult.Failed);
		}
	}
}
