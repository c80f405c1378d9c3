/*
 * Runs one configured action when a reward button is clicked: it closes the rewards or
 * achievements page through Zenmeza, shows or hides a child detail panel, or posts a reward index
 * together with an e-mail address read from a text label. A click does something only while the
 * component is enabled and its trigger is OnClick. The expand and collapse actions swap the action
 * field after each click, so one button toggles its child panel back and forth.
 */
using UnityEngine;

public class ZenmezaGui_UIRewardsButton : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
	}

	public enum Action
	{
		CloseRewardsPage,
		CloseAchievementsPage,
		RedeemReward_Expand,
		RedeemReward_Collapse,
		SendReward,
	}

	/// <summary>
	/// Only OnClick is acted on; with any other value, a click passes straight through without
	/// running an action.
	/// </summary>
	public Trigger trigger = Trigger.OnClick;
	public Action action = Action.CloseRewardsPage;

	public GameObject parentPanel = null;
	public GameObject childPanel = null;

	/// <summary>
	/// Passed as the first argument of Zenmeza.PostUserRewardEmailRedemption when the action is
	/// SendReward.
	/// </summary>
	public int rewardRedeemIndex = 0;

	public string rewardIdStr = string.Empty;

	public string emailStr = string.Empty;
	/// <summary>
	/// When set, its text replaces emailStr on every SendReward click, so a value typed into
	/// emailStr in the inspector is kept only while this label is null.
	/// </summary>
	public UnityEngine.UI.Text emailUILabel;

	private int debugLevel = 0;
	
	private float originalSize;
	
	// Use this for initialization
	void Start ()
	{
		if (debugLevel > 0) Debug.Log("ZenmezaGui_UIRewardsButton[" + name + "]: Start");

		// Initialize the object.
		if (null != parentPanel)
		{
			// The y scale of parentPanel is recorded once at Start; with no parentPanel,
			// originalSize stays 0.
			originalSize = parentPanel.transform.localScale.y;
			if (debugLevel > 0) Debug.Log("ZenmezaGui_UIRewardsButton[" + name + "]: originalSize: " + originalSize);
		}
	}

	void OnHover (bool isOver)
	{
		if (enabled)
		{
			if (isOver)
			{
				if (trigger == Trigger.OnMouseOver)
				{
				}
			}
			else if (trigger == Trigger.OnMouseOut)
			{
			}
		}
	}

	void OnPress (bool isPressed)
	{
		if (enabled)
		{
			if (isPressed)
			{
				if (trigger == Trigger.OnPress)
				{
				}
			}
			else if (trigger == Trigger.OnRelease)
			{
			}
		}
	}

	public void OnClick()
	{
		if (enabled)
		{
			if (trigger == Trigger.OnClick)
			{
				Debug.Log("ZenmezaGui_NGUIRewardsButton: onClick");
				if (action == Action.CloseRewardsPage)
				{
					if (debugLevel > 0) Debug.Log("ZenmezaGui_NGUIRewardsButton: onClick - CloseRewardsPage");
	                // The page component hides itself first, and then the static
	                // Zenmeza.hideRewardsPage is called.
	                Zenmeza.instance.zenmezaRewardsPage.HideRewardsPage();
					Zenmeza.hideRewardsPage();
				}
				else if (action == Action.RedeemReward_Expand)
				{
					if (debugLevel > 0) Debug.Log("ZenmezaGui_NGUIRewardsButton: onClick - RedeemReward_Expand");
					if (null != childPanel)
					{
						childPanel.SetActive(true);
					}					
					// The action field itself holds the toggle state, so the inspector setting
					// only decides whether the first click expands or collapses.
					action = Action.RedeemReward_Collapse;
				}
				else if (action == Action.RedeemReward_Collapse)
				{
					if (debugLevel > 0) Debug.Log("ZenmezaGui_NGUIRewardsButton: onClick - RedeemReward_Collapse");
					if (null != childPanel)
					{
						childPanel.SetActive(false);
					}					
					action = Action.RedeemReward_Expand;
				}
				else if (action == Action.SendReward)
				{
					if (debugLevel > 0) Debug.Log("ZenmezaGui_NGUIRewardsButton: onClick - SendReward");
					if (null != emailUILabel)
					{
						emailStr = emailUILabel.text;
					}
					else
					{
						// The reward is still posted after this warning, using whatever emailStr
						// already held, which is empty by default.
						Debug.LogWarning("ZenmezaGui_NGUIRewardsButton: onClick - SendReward: emailUILabel is invalid!");	
					}
					if (debugLevel > 0) Debug.Log("ZenmezaGui_NGUIRewardsButton: onClick - SendReward: " + rewardRedeemIndex + " to " + emailStr);
					Zenmeza.PostUserRewardEmailRedemption(rewardRedeemIndex, emailStr);

				}
				else if (action == Action.CloseAchievementsPage)
				{
					if (debugLevel > 0) Debug.Log("ZenmezaGui_NGUIRewardsButton: onClick - CloseAchievementsPage");
					Zenmeza.instance.zenmezaAchievementsPage.HideAchievementsPage();
					Zenmeza.hideAchievementsPage();
				}

			}
		}
	}
}
