/*
 * Handles two results-banner buttons. One opens the rewards page, switches the game-over flow to
 * the marketplace and logs an analytics event. The other opens the brand campaign link and logs
 * its own event.
 */
using UnityEngine;
using Data;

public class ZenmezaAchievementBanner : MonoBehaviour {

	

	public void OnMarketplaceButtonPressed()
	{
		ZenmezaManager zenmezaManager = GameObject.Find("ZenmezaManager").GetComponent<ZenmezaManager>();
		if (zenmezaManager != null)
		{
			zenmezaManager.LaunchRewardsPage();
		}

		GameOverScreen gameOver = GameObject.Find ("GameOver").GetComponent<GameOverScreen>();
		gameOver.SetMainFlowTrigger ("to_zenmezaMarketplace");

		// Trigger brand campaign analytics
		GameObject brandManagerObj = GameObject.Find ("BrandCampaignManager");
		// The analytics event is sent only when a BrandCampaignManager object exists in the scene.
		if (brandManagerObj != null) {
			BrandCampaignManager brandManager = brandManagerObj.GetComponent<BrandCampaignManager>();
			brandManager.SendAnalyticsEvent("Results", "Results Banner Zenmeza Marketplace Pressed", "Bottom Right", true);
		}
	}
	
	public void OnBrandCampaignURLPressed ()
	{
		GameObject brandCampaignObj = GameObject.Find ("BrandCampaignManager");
		if (brandCampaignObj != null) {
			BrandCampaignManager brandManager = brandCampaignObj.GetComponent<BrandCampaignManager>();
			if (brandManager != null)
			{
				brandManager.OnBrandURLPressed();
				brandManager.SendAnalyticsEvent("Results", "Results Banner URL", "Bottom Middle", true, 1);
			}		
		}
	}
}
