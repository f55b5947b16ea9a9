/*
 * Builds the banner and interstitial ad clients, always returning the Android versions with the
 * given listener passed through.
 */
using UnityEngine;

namespace GoogleMobileAds
{
	internal class GoogleMobileAdsClientFactory
	{
		internal static Common.IGoogleMobileAdsBannerClient GetGoogleMobileAdsBannerClient(
			Common.IAdListener listener)
		{
				return new Android.AndroidBannerClient(listener);
		}

		internal static Common.IGoogleMobileAdsInterstitialClient GetGoogleMobileAdsInterstitialClient(
			Common.IAdListener listener)
		{
				return new Android.AndroidInterstitialClient(listener);

		}
	}
}
