/*
 * Static settings read at runtime: a debug flag, the label of the first scenario, and identifiers
 * for i-mobile and AdMob ads.
 */
using UnityEngine;

public static class GlobalSetting
{
    // 開発設定
    public static bool IsDebug = false; 

    // 最初のシナリオ
    public static string StartScenario = "1-1";

    public static string iMobile_Publisher_ID = "YOUR_IMOBILE_PUBLISHER_ID";
    public static string AdMob_Banner_AdUnitID = "YOUR_ADMOB_BANNER_AD_UNIT_ID";
    public static string AdMob_Interstitial_AdUnitID = "YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID";
}
