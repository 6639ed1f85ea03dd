// Stand-in for Google Mobile Ads (GoogleMobileAds.Api): an interstitial that never loads.
using System;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		AdRequest() { }

		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class InterstitialAd
	{
		public InterstitialAd(string adUnitId) { }

		// Never raised: no ad is ever shown.
		public event EventHandler<EventArgs> OnAdClosed { add { } remove { } }

		public void LoadAd(AdRequest request) { }

		public bool IsLoaded() { return false; }

		public void Show() { }

		public void Destroy() { }
	}
}
