// Stand-in of the Google Mobile Ads plug-in's API (GoogleMobileAds.Api and .Common): banner and
// interstitial ads that get their clients from GoogleMobileAdsClientFactory.
using System;
using GoogleMobileAds.Common;

namespace GoogleMobileAds.Common
{
	using GoogleMobileAds.Api;

	public interface IAdListener
	{
		void FireAdClosed();
	}

	public interface IGoogleMobileAdsBannerClient
	{
		void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position);
		void LoadAd(AdRequest request);
	}

	public interface IGoogleMobileAdsInterstitialClient
	{
		void CreateInterstitialAd(string adUnitId);
		void LoadAd(AdRequest request);
		bool IsLoaded();
		void ShowInterstitial();
		void DestroyInterstitial();
	}
}

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			/// <summary>
			/// The built request is always empty here, whereas the plug-in's Builder also takes
			/// options such as keywords before Build.
			/// </summary>
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class AdSize
	{
		public static readonly AdSize SmartBanner = new AdSize();
	}

	/// <summary>
	/// Only Bottom exists here, while the plug-in's AdPosition also has Top and corner placements.
	/// </summary>
	public enum AdPosition { Bottom }

	public class BannerView : IAdListener
	{
		readonly IGoogleMobileAdsBannerClient client;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			client = GoogleMobileAdsClientFactory.GetGoogleMobileAdsBannerClient(this);
			client.CreateBannerView(adUnitId, adSize, position);
		}

		public void LoadAd(AdRequest request) { client.LoadAd(request); }
		void IAdListener.FireAdClosed() { }
	}

	public class InterstitialAd : IAdListener
	{
		readonly IGoogleMobileAdsInterstitialClient client;

		public event EventHandler<EventArgs> AdClosed;

		public InterstitialAd(string adUnitId)
		{
			client = GoogleMobileAdsClientFactory.GetGoogleMobileAdsInterstitialClient(this);
			client.CreateInterstitialAd(adUnitId);
		}

		public void LoadAd(AdRequest request) { client.LoadAd(request); }
		public bool IsLoaded() { return client.IsLoaded(); }
		public void Show() { client.ShowInterstitial(); }
		public void Destroy() { client.DestroyInterstitial(); }
		void IAdListener.FireAdClosed() { AdClosed?.Invoke(this, EventArgs.Empty); }
	}
}
