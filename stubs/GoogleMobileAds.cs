// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api): a banner that only says what it does.
// No ad network is reached.
using System;

namespace GoogleMobileAds.Api
{
	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize();
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() => new AdRequest();
		}
	}

	public class BannerView
	{
		readonly string adUnitId;
		readonly AdPosition position;

		/// <summary>Whether the banner is on the screen.</summary>
		public bool showing { get; private set; }

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			this.adUnitId = adUnitId;
			this.position = position;
		}

		public void LoadAd(AdRequest request)
		{
			Console.WriteLine("[ad] banner " + adUnitId + " loaded at the " + position);
			Show();
		}

		public void Show()
		{
			showing = true;
		}

		public void Hide()
		{
			showing = false;
			Console.WriteLine("[ad] banner hidden");
		}

		public void Destroy()
		{
			showing = false;
			Console.WriteLine("[ad] banner destroyed");
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
	}

	public class CustomNativeEventArgs : EventArgs
	{
	}
}
