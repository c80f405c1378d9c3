/*
 * Shows the push-notification upsell and swaps in a thanks panel once the player opts in. Entering
 * the screen finds both panels, so OnEnablePushNotifications relies on OnScreenEntry having run.
 * Entry also records a "later" with UpsellManager straight away, whether or not the player
 * accepts.
 */
using UnityEngine;
using MelriLor;

public class PushNotificationUpsellScreen : UISceneBase
{
	private GameObject node_normal;
	private GameObject node_thanks;

	public void OnScreenEntry()
	{
		node_normal = transform.FindChild("Upsell").gameObject;
		node_thanks = transform.FindChild("Thanks").gameObject;

		node_normal.SetActive(true);
		node_thanks.SetActive(false);

		GameObject node_bullet_2 = node_normal.transform.FindChild("Panel/bullet_2").gameObject;
		GameObject node_item_2 = node_normal.transform.FindChild("Panel/item_2").gameObject;

		// The second bullet and its item show only when the system language is English.
		bool is_english = (Application.systemLanguage == SystemLanguage.English);

		node_bullet_2.SetActive(is_english);
		node_item_2.SetActive(is_english);

		Singleton<UpsellManager>.Instance.SetPushNotificationsLater();
	}

	public void OnEnablePushNotifications()
	{
		MelriLor.Notifications.PushNotifications.Instance.RegisterDevice();

		node_normal.SetActive(false);
		node_thanks.SetActive(true);
	}
}
