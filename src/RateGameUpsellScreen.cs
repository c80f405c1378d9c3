/*
 * Asks the player to rate the game and swaps to a thanks panel after OnRateGame marks the game
 * rated and opens the rating link. OnRateGameLater defers the prompt through UpsellManager, and
 * OnScreenEntry must run first to find the panels.
 */
using UnityEngine;
using MelriLor;

public class RateGameUpsellScreen : UISceneBase
{
	private GameObject node_normal;
	private GameObject node_thanks;

	public void OnScreenEntry()
	{
		node_normal = transform.FindChild("Upsell").gameObject;
		node_thanks = transform.FindChild("Thanks").gameObject;

		node_normal.SetActive(true);
		node_thanks.SetActive(false);
	}

	public void OnRateGame()
	{
		Singleton<UpsellManager>.Instance.SetGameRated();
		Application.OpenURL(GameDefines.RateGameLink);

		node_normal.SetActive(false);
		node_thanks.SetActive(true);
	}

	public void OnRateGameLater()
	{
		Singleton<UpsellManager>.Instance.SetRateGameLater();
	}
}
