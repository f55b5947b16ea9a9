// Stand-in of the ad service behind the Android clients (a plain stand-in: no network). Ads load at
// once, unless the environment sets ADS_NO_FILL=1 (the service has no ad to give); a shown
// interstitial stays open as the object "Ad" until the player taps "Ad/Close".
using System;
using GoogleMobileAds.Api;
using GoogleMobileAds.Common;
using UnityEngine;
using UnityEngine.UI;

namespace GoogleMobileAds.Android
{
	public class AndroidBannerClient : IGoogleMobileAdsBannerClient
	{
		public AndroidBannerClient(IAdListener listener) { }
		public void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position) { Debug.Log("Ad: banner at " + position); }
		public void LoadAd(AdRequest request) { Debug.Log("Ad: banner loaded"); }
	}

	public class AndroidInterstitialClient : IGoogleMobileAdsInterstitialClient
	{
		readonly IAdListener listener;
		bool loaded;

		public AndroidInterstitialClient(IAdListener listener) { this.listener = listener; }

		public void CreateInterstitialAd(string adUnitId) { }
		public void LoadAd(AdRequest request) { loaded = Environment.GetEnvironmentVariable("ADS_NO_FILL") != "1"; }
		public bool IsLoaded() { return loaded; }
		public void DestroyInterstitial() { loaded = false; }

		public void ShowInterstitial()
		{
			if (!loaded) return;
			loaded = false;
			Debug.Log("Ad: interstitial shows (tap Ad/Close)");
			var ad = new GameObject("Ad", typeof(RectTransform));
			UnityEngine.Object.DontDestroyOnLoad(ad);
			var close = new GameObject("Close", typeof(RectTransform), typeof(Button));
			close.transform.SetParent(ad.transform, false);
			close.GetComponent<Button>().onClick.AddListener(() => {
				UnityEngine.Object.Destroy(ad);
				listener.FireAdClosed();
			});
		}
	}
}
