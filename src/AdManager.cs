/*
 * Keeps one AdMob manager alive across scenes that shows a bottom smart banner and keeps an
 * interstitial loaded. Start loads the banner and the first interstitial. ShowInterstitial shows
 * the ad only when it is loaded and stores a one-shot callback, which OnInterstitialClosed runs
 * after destroying the closed ad and requesting the next one.
 */
using UnityEngine;
using System;
using GoogleMobileAds.Api;

public class AdManager : MonoBehaviour
{
	public static AdManager instance = null;

	private InterstitialAd interstitial;
	private Action interstitialClose = null;

	void Awake()
	{
		// The first instance is kept across scene loads, and any later copy destroys its own
		// GameObject.
		if(instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	// Use this for initialization
	void Start () 
	{
		BannerView bannerView = new BannerView(GlobalSetting.AdMob_Banner_AdUnitID, AdSize.SmartBanner, AdPosition.Bottom);

		AdRequest.Builder builder = new AdRequest.Builder();
		AdRequest request = builder.Build();
		
		bannerView.LoadAd(request);
		
		RequestInterstitial();

	}
	
	private void RequestInterstitial()
	{
		interstitial = new InterstitialAd(GlobalSetting.AdMob_Interstitial_AdUnitID);
		
		AdRequest.Builder builder = new AdRequest.Builder();
		AdRequest request = builder.Build();

		// Every new interstitial gets this handler, so each close leads to a fresh request.
		interstitial.AdClosed += OnInterstitialClosed;
		interstitial.LoadAd(request);
	}


	public bool CheckInterstitialLoaded()
	{
		return interstitial.IsLoaded();
	}

	
	public bool ShowInterstitial(Action interstitialClose = null)
	{
		Debug.Log("ShowInterstitial() isLoaded: "+interstitial.IsLoaded());
		if(interstitial.IsLoaded())
		{
			// The callback is stored only when the ad will show, so a false return leaves any
			// earlier callback in place.
			this.interstitialClose = interstitialClose;
			
			interstitial.Show();
			return true;
		}
		return false;
	}
	
	private void OnInterstitialClosed(object sender, EventArgs e)
	{
		Debug.Log("OnInterstitialClosed");

		interstitial.Destroy();

		if(interstitialClose != null)
		{
			interstitialClose();
			// Cleared so the callback runs once for each shown ad.
			interstitialClose = null;
		}
		RequestInterstitial();
	}

	public void Re_requestInterstitial()
	{
		// The unshown ad is destroyed before a fresh one replaces it.
		interstitial.Destroy();
		RequestInterstitial();
	}


}
