using UnityEngine;
using UnityEngine.Sprites;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ZenmezaAccountData : ZenmezaGui_BaseAccountPage {
	
	public GameObject account_screen;

	public GameObject login_section;
	public GameObject login_email_input_field_obj;
	private InputField login_email_input_field;

	public GameObject logged_in_section;
	public GameObject logged_in_text_obj;
	private Text logged_in_text;

	
	
	// Use this for initialization
	void Start () {

		if (login_email_input_field_obj) {
			login_email_input_field = login_email_input_field_obj.GetComponent<InputField>();
		}

		if (logged_in_text_obj) {
			logged_in_text = logged_in_text_obj.GetComponent<Text>();
		}


	}
	
	/* 	this class extends ZenmezaGui_BaseAccountPage class
		the methods below are inherited methods
	*/
	// when user press the account button, show account screen
	public override void ShowAccountPage() { base.ShowAccountPage(); OnAccountScreenEnter(); }
	// when user press the close button, close account screen
	public override void HideAccountPage() { base.HideAccountPage(); }
	
	// called after account page is shown
	public void OnAccountScreenEnter() {
		UpdateAccountPageData ();
		
	}
	
	// called when user account data is loaded from server
	// null if user account is not found
	public override void setUserAccount(ZenmezaDataManager.UserAccount user_account) {
		base.setUserAccount(user_account);
		
		UpdateAccountPageData();
		Zenmeza.GetInstance().zenmezaRewardsPage.RefreshUserDetails();
		
	}
	
	// called after user account data on server is updated
	public override void updateUserAccount(ZenmezaDataManager.UserAccount user_account) {
		base.updateUserAccount(user_account);
		
		UpdateAccountPageData();
		
	}
	
	
	// called after click on update account button
	public override void OnUpdateAccountButtonPressed() {
		base.OnUpdateAccountButtonPressed();
		
		if (login_email_input_field == null)
			return;

		if (MelriLor.Core.NetworkState.CurrentState != MelriLor.Core.NetworkState.Status.Online) {
			ZenmezaManager zenmezaManager = GameObject.Find("ZenmezaManager").GetComponent<ZenmezaManager>();
			zenmezaManager.LaunchFeedbackPopup("ID_LOGIN_OFFLINE");
			if (zenmezaManager.input_shield != null) {
				zenmezaManager.input_shield.SetActive(false);
			}
			return;
		}

		ZenmezaDataManager.UserAccount user_account = new ZenmezaDataManager.UserAccount();

		// entered values
		user_account.email = login_email_input_field.text;
		user_account.zipcode = "0";
		
		updateUserAccount(user_account);
		
	}
	
	// update account page with current data
	private void UpdateAccountPageData() {
		StartCoroutine(CoroutineUpdateAccountPageData());
	}
	
	IEnumerator CoroutineUpdateAccountPageData() {
		while(!Zenmeza.getUserAccountComplete) {
			
			yield return new WaitForSeconds(1);
			
		}

		if (userAccount != null)
		{
			bool logged_in = userAccount.email != null && userAccount.email.Length > 0;

			if (login_section != null)
			{
				login_section.SetActive(!logged_in);
			}
			if (logged_in_section != null)
			{
				logged_in_section.SetActive(logged_in);
				if (logged_in && logged_in_text != null)
				{
					logged_in_text.text = userAccount.email;
				}
			}
		}
	
	}
	
	
	// update gui message on screen
	public override void updateMessage(string messageStr) {
		Debug.Log ("ZenmezaAccountData updateMessage: " + messageStr);
	}
	
}
