/*
 * Base MonoBehaviour for a rewards page. It holds the user's LP balance and reward list. The show,
 * hide and per-reward update methods here only log when debugLevel is above zero; subclasses
 * override them to do the work.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZenmezaGui_BaseRewardsPage : MonoBehaviour {

	public static ZenmezaGui_BaseInGameHook instance = null;

	private static GameObject container;

	public long userLPBalance;
	public List<ZenmezaDataManager.Reward> userRewards = new List<ZenmezaDataManager.Reward>();

	/// <summary>
	/// Static, so every rewards page instance shares one selected index.
	/// </summary>
	protected static int redeemRewardIndex;
	protected string emailStr = string.Empty;

	protected static int debugLevel;

	/// <summary>
	/// Static, so each outcome flag is shared by all rewards page instances and subclasses.
	/// </summary>
	public static bool could_not_afford, redemption_maxed, invalid_email, unknown_error;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public virtual void updateUserRewards(List<ZenmezaDataManager.Reward> inputUserRewards) {
		if (debugLevel > 0) {
			Debug.Log ("ZenmezaGui_RewardsPage: updateUserRewards: ");
		}

		// The caller's list is stored by reference rather than copied, so later changes the caller
		// makes to that list also show in userRewards.
		userRewards = inputUserRewards;
	}

	public virtual void ShowRewardsPage() {
		if (debugLevel > 0) {
			Debug.Log ("ZenmezaGui_RewardsPage: ShowRewardsPage: ");
		}
	}

	public virtual void HideRewardsPage() {
		if (debugLevel > 0) {
			Debug.Log ("ZenmezaGui_RewardsPage: HideRewardsPage: ");
		}
	}

	public virtual void updateReward(int rewardIndex) {
		if (debugLevel > 0) {
			Debug.Log ("ZenmezaGui_RewardsPage: updateReward: " + rewardIndex);
		}
	}

	public virtual void updateRewardData(int rewardIndex) {
		if (debugLevel > 0) {
			Debug.Log ("ZenmezaGui_RewardsPage: updateRewardData: " + rewardIndex);
		}
	}

	public virtual void RefreshUserDetails () {
	}
}
