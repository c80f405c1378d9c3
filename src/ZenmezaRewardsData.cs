using UnityEngine;
using UnityEngine.UI;							// for Text, etc.

using System.Collections.Generic;				// for List<>

public class ZenmezaRewardsData : ZenmezaGui_BaseRewardsPage
{
	public GameObject reward_screen = null;				// visibility is controlled by others
	public GameObject reward_holder = null;				// holds prefab_rewards
	public GameObject prefab_reward = null;				// prefab for reward
	public GameObject points_text_obj = null;			// GameObject containing the UIText we display points in
	private Text points_text;							// actual UIText we display points in
	public GameObject user_email_obj = null;			// visible only when email is valid
	public GameObject account_notification = null;		// visible only when email is invalid (the "Verify Account" message)

	private List<RawImage> reward_textures = null;
	
	public GameObject input_shield = null;

	public BrandCampaignManager brand_campaign_manager = null;

	// Use this for initialization
	void Start ()
	{
		// start it stripped
		StripList();
		
		reward_textures = new List<RawImage>();
		
		// get the UIText for the points label
		if (points_text_obj != null)
			points_text = points_text_obj.GetComponent<Text>();
	}
	
	public override void updateUserRewards (List<ZenmezaDataManager.Reward> inputUserRewards)
	{
		base.updateUserRewards(inputUserRewards);

		// sort descending by cost (whole point)
		userRewards.Sort((x, y) => y.lp.CompareTo(x.lp));
	}

	public override void ShowRewardsPage ()
	{
		base.ShowRewardsPage();
		
		// update the list with what we've got
		RefreshRewards();

		// ZENMEZA_CROSSPROMO_ANALYTICS
		if (brand_campaign_manager != null)
			brand_campaign_manager.SendAnalyticsEvent(
				"Zenmeza Marketplace",
				"Zenmeza Rewards Shown",
				"Middle", true, 0, -1,
				null, null
				);
	}
	
	public override void HideRewardsPage ()
	{
		base.HideRewardsPage();
		
		// don't deactivate the reward_holder GameObject, since
		// it is the same on all pages
		StripList();
	}
	
	public override void updateReward (int rewardIndex)
	{
		base.updateReward(rewardIndex);
		
		RefreshUserDetails();
	}

	public override void updateRewardData (int rewardIndex)
	{
		base.updateRewardData(rewardIndex);

		if (rewardIndex < 0 || rewardIndex >= userRewards.Count || rewardIndex >= reward_textures.Count)
			return;

		ZenmezaDataManager.Reward reward = userRewards[rewardIndex];
		RawImage reward_texture = reward_textures[rewardIndex];

		if (reward_texture == null || reward.tex == null)
			return;

		if (reward_texture.enabled)
		{
			// set the texture
			reward_texture.texture = reward.tex;
		}
		else
		{
			Debug.Log ("reward_texture is invalid!");
		}
	}
	
	void StripList()
	{
		if (reward_screen == null || reward_holder == null)
			return;
		
		List<GameObject> childList = new List<GameObject>();
		
		// destroy in this translated GameObject (and by consequence its children)
		for (int i=0; i < reward_holder.transform.childCount; i++)
		{
			childList.Add(reward_holder.transform.GetChild (i).gameObject);
		}
		
		foreach (GameObject child in childList)
		{
			Destroy (child);
		}
		
		// reset the scroller
		GameObject rewardScreenGameObject = reward_screen.transform.FindChild("ScrollRect").gameObject;
		ScrollRect scrollReferenceRewards = rewardScreenGameObject.GetComponent<ScrollRect>();
		scrollReferenceRewards.verticalNormalizedPosition = 1f;
		
		// update the canvas
		Canvas.ForceUpdateCanvases();
	}
	
	void RefreshRewards()
	{
		StripList();
		
		// update the point balance
		RefreshUserDetails();
		
		reward_textures = new List<RawImage>();

		if (userRewards == null || userRewards.Count <= 0)
			return;

		for (int i=0; i < userRewards.Count; i++)
		{
			ZenmezaDataManager.Reward reward = userRewards[i];
			if (debugLevel > 0) Debug.Log ("Reward[" + i + "] name: " + reward.name);
			
			// clone the rewards object
			GameObject clonedReward = Instantiate(prefab_reward);
			
			// FIND A PARENT
			clonedReward.transform.SetParent(reward_holder.transform);
			clonedReward.transform.localScale = new Vector3(1, 1, 1);
			
			// ZenmezaRewardItem = the script attached to the prefabbed object
			ZenmezaRewardItem rewardItem = clonedReward.GetComponent<ZenmezaRewardItem>();
			rewardItem.reward_item_index = i;
			rewardItem.input_shield = input_shield;

			UpdateRewardItem(reward, i, clonedReward);
		}
	}

	public void UpdateRewardItem (ZenmezaDataManager.Reward reward, int reward_index, GameObject reward_item)
	{
		// fill in the fields
		Text name_text = reward_item.transform.FindChild ("ProductImage/ProductText").GetComponent<Text>();
		Text description_text = reward_item.transform.FindChild ("DescriptionSection/SendRewardText").GetComponent<Text>();
		Text cost_text = reward_item.transform.FindChild ("ProductImage/CostText").GetComponent<Text>();
		Text tos_text = reward_item.transform.FindChild("TermsOfService/TermsText").GetComponent<Text>();
		InputField email_inputfield = reward_item.transform.FindChild("RedeemSection/Email/InputField").GetComponent<InputField>();
		GameObject prod_image = reward_item.transform.FindChild("ProductImage/ProductSpace").gameObject;
		
		name_text.text = reward.name;
		description_text.text = reward.description;
		tos_text.text = reward.tos_text;
		
		UILocalise cost_text_localise = cost_text.GetComponent<UILocalise>();
		cost_text_localise.SetKeyWithArgs("ID_REWARD_COST", new object[] { 
			reward.lp.ToString("N0")
		});

		// pre-fill the email if we know it
		email_inputfield.text = string.Empty;
		if (ZenmezaGui_BaseAccountPage.userAccount != null)
		{
			string email = ZenmezaGui_BaseAccountPage.userAccount.email;
			if (email != null)
			{
				email_inputfield.text = email;
			}
		}

		Zenmeza.updateRewardData(reward_index);

		RawImage reward_texture = prod_image.GetComponent<RawImage>();
		reward_textures.Add (reward_texture);

		if (reward.tex != null)
		{
			// set the texture
			if (reward_texture != null && reward_texture.enabled)
			{
				reward_texture.texture = reward.tex;
			}
			else
			{
				Debug.Log ("UITexture texture1 is invalid!");
			}
		}
		else if (debugLevel > 0) Debug.Log ("userRewards["+reward_index+"] texture is null!");


	}

	public override void RefreshUserDetails ()
	{
		// turn off the input shield if we were waiting for that
		if (ZenmezaManager.input_shield_on_from_user_update && input_shield != null)
		{
			input_shield.SetActive(false);
			ZenmezaManager.input_shield_on_from_user_update = false;
		}

		// update the balance
		userLPBalance = Zenmeza.GetInstance().getDataManager().getUserLPBalance();
		
		if (points_text != null)
		{
			UILocalise points_text_localise = points_text.GetComponent<UILocalise>();
			points_text_localise.SetKeyWithArgs("ID_ZENMEZA_MARKETPLACE_POINTS", new object[] { 
				userLPBalance.ToString("N0")
			});
			points_text_localise.OnLocalize();
		}
		
		// now do the email
		string email = (ZenmezaGui_BaseAccountPage.userAccount != null) ? ZenmezaGui_BaseAccountPage.userAccount.email : null;
		
		if (user_email_obj != null)
			user_email_obj.gameObject.SetActive(email != null && email.Length > 0);
		
		if (account_notification != null)
			account_notification.SetActive(email == null || !(email.Length > 0));
	}
}
