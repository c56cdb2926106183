using GoogleMobileAds.Api;
using UnityEngine;

/// <summary>
/// Shows the banner ad of the menu; kept through the game scene until GoBackToMenu or a purchase
/// destroys it.
/// </summary>
public class AdsManager : MonoBehaviour
{
	public static AdsManager Instance;
	public string bannerAdUnitId;
	public BannerView bannerView;

	void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		DontDestroyOnLoad(this);
	}

	public void Init()
	{
		bannerView = new BannerView(bannerAdUnitId, AdSize.Banner, AdPosition.Bottom);
		bannerView.LoadAd(new AdRequest.Builder().Build());
	}
}
