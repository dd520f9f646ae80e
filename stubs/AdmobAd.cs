// Stand-in for the Admob ad plug-in, not rebuilt: one interstitial can be ready; showing it prints
// "ad: interstitial" and uses it up.
using System;

public class AdmobAd
{
	static readonly AdmobAd instance = new AdmobAd();
	bool ready;

	public static AdmobAd Instance() => instance;

	public void LoadInterstitialAd(bool flag) => ready = true;

	public void ShowInterstitialAd()
	{
		if (ready)
			Console.WriteLine("ad: interstitial");
		ready = false;
	}
}
