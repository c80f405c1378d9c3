/*
 * Binds a Unity UI account panel, found by name in the scene, to the base class's account data.
 * setMenuPanelCanvasObj must run first: it builds every path from the canvas's full hierarchy
 * path, looks up the labels and input fields, wires the merge and update buttons, and then hides
 * the panel. ShowAccountPage and setUserAccount start a coroutine that waits until Zenmeza reports
 * the account fetch complete, then copies userAccount into the labels and fields. The update
 * button reads the fields back into a new UserAccount for updateUserAccount, and updateMessage
 * shows a message panel with a close button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ZenmezaGui_UIAccountPage : ZenmezaGui_BaseAccountPage {

	/// <summary>
	/// Public and not assigned in this class. ShowAccountPage opens this menu alongside the account
	/// panel, and only warns if it is null.
	/// </summary>
	public ZenmezaGui_UIMenuPanel uiMenuPanel;

	//main zenmeza panel and children
	private GameObject menuPanelCanvasObj;
	private GameObject accountPanelObj;
	private GameObject closePanelButtonObj;

	private GameObject labelPointsObj;
	private GameObject labelMyPointsObj;

	private GameObject mergePointsButtonObj;
	private GameObject mergePointsEmailObj;

	private GameObject messagePanelObj;

	private GameObject inputFieldFirstNameObj;
	private GameObject inputFieldLastNameObj;
	private GameObject inputFieldEmailObj;
	private GameObject inputFieldCityObj;
	private GameObject inputFieldZipObj;
	private GameObject updateInfoButtonObj;

	/// <summary>
	/// Stays empty until setMenuPanelCanvasObj runs. The data coroutine and updateMessage build
	/// child paths from it.
	/// </summary>
	private string accountPanelPath = string.Empty;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Only deactivates the account panel. The menu panel opened by ShowAccountPage is left as it
	/// is.
	/// </summary>
	public void onClickClosePanel() {
		if(accountPanelObj != null) {
			accountPanelObj.SetActive(false);
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: onClickClosePanel: accountPanelObj is null!");
		}
	}

	/// <summary>
	/// Every object reference and the panel path are resolved here, so this must be called before
	/// the page is shown. Objects that are not found are logged and left null. Example: a canvas
	/// named Canvas at the scene root gives the path /Canvas/ZenmezaMenuPanel/AccountPanel.
	/// </summary>
	public void setMenuPanelCanvasObj(GameObject inputMenuPanelCanvasObj) {
		menuPanelCanvasObj 		= inputMenuPanelCanvasObj;
		string pathStr = GetGameObjectPath(menuPanelCanvasObj);

		// GameObject.Find only returns active objects, so these lookups need the panel active at
		// this point. The panel is hidden only at the end of this method.
		accountPanelObj = GameObject.Find (pathStr + "/ZenmezaMenuPanel/AccountPanel");
		accountPanelPath = pathStr + "/ZenmezaMenuPanel/AccountPanel";
		closePanelButtonObj = GameObject.Find(pathStr + "/ZenmezaMenuPanel/AccountPanel/ClosePanelButton");

		// This is the Text child of the merge email input field. MergePoints later reads the
		// displayed text from it.
		mergePointsEmailObj = GameObject.Find(pathStr + "/ZenmezaMenuPanel/AccountPanel/ScrollView/MultiAccountPanel/AccountPanel/MergePointsEmailInputField/Text");
		if(mergePointsEmailObj == null) {
			Debug.LogWarning("ZenmezaGui_UIAccountPage: mergePointsEmailObj is missing!");
		}

		mergePointsButtonObj = GameObject.Find(pathStr + "/ZenmezaMenuPanel/AccountPanel/ScrollView/MultiAccountPanel/AccountPanel/MergePointsButton");
		if(mergePointsButtonObj != null) {
			Button uiButton = mergePointsButtonObj.GetComponent<Button>();
			// Clearing the listeners first means a repeated call adds one handler instead of
			// stacking another, so a single click still merges only once.
			uiButton.onClick.RemoveAllListeners();
			uiButton.onClick.AddListener(()=>{
				if(debugLevel > 0) {
					Debug.Log("Button " + uiButton.name + " has been clicked!");
				}

				MergePoints();
			});
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: menuAccountButtonObj is missing!");
		}

		// The reference is taken while the panel is visible, so updateMessage can reactivate it
		// later even though it is hidden here.
		messagePanelObj = GameObject.Find(accountPanelPath + "/MessagePanel");
		if(messagePanelObj != null) {
			messagePanelObj.SetActive(false);
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: messagePanelObj is null!");
		}

		

		labelPointsObj = GameObject.Find(accountPanelPath + "/PointsText");
		if(labelPointsObj == null) {
			Debug.LogWarning("ZenmezaGui_UIAccountPage: PointsText not found!");
		}

		labelMyPointsObj = GameObject.Find(accountPanelPath + "/ScrollView/MultiAccountPanel/AccountPanel/MyPointsValue");
		if(labelMyPointsObj == null) {
			Debug.LogWarning("ZenmezaGui_UIAccountPage: MyPointsValue not found!");
		}

		inputFieldFirstNameObj = GameObject.Find(accountPanelPath + "/ScrollView/MultiAccountPanel/AccountInfoPanel/InputFieldFirstName");
		if(inputFieldFirstNameObj == null) {
			Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldFirstNameObj not found!");
		}
		inputFieldLastNameObj = GameObject.Find(accountPanelPath + "/ScrollView/MultiAccountPanel/AccountInfoPanel/InputFieldLastName");
		if(inputFieldLastNameObj == null) {
			Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldFirstNameObj not found!");
		}
		inputFieldEmailObj = GameObject.Find(accountPanelPath + "/ScrollView/MultiAccountPanel/AccountInfoPanel/InputFieldEmail");
		if(inputFieldEmailObj == null) {
			Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldEmailObj not found!");
		}
		inputFieldCityObj = GameObject.Find(accountPanelPath + "/ScrollView/MultiAccountPanel/AccountInfoPanel/InputFieldCity");
		if(inputFieldCityObj == null) {
			Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldCityObj not found!");
		}
		inputFieldZipObj = GameObject.Find(accountPanelPath + "/ScrollView/MultiAccountPanel/AccountInfoPanel/InputFieldZipcode");
		if(inputFieldZipObj == null) {
			Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldZipObj not found!");
		}

		updateInfoButtonObj = GameObject.Find (pathStr + "/ZenmezaMenuPanel/AccountPanel/ScrollView/MultiAccountPanel/AccountInfoPanel/UpdateInfoButton");
		if(updateInfoButtonObj != null) {
			Button uiButton = updateInfoButtonObj.GetComponent<Button>();
			uiButton.onClick.RemoveAllListeners();
			// Builds a fresh UserAccount from only the fields that were found. A property whose
			// field is missing keeps whatever value a new UserAccount starts with.
			uiButton.onClick.AddListener(()=>{
				if(debugLevel > 0) {
					Debug.Log("Button " + uiButton.name + " has been clicked!");
				}

				ZenmezaDataManager.UserAccount inputUserAccount = new ZenmezaDataManager.UserAccount();

				if(inputFieldFirstNameObj != null) {
					InputField uiInput = inputFieldFirstNameObj.GetComponent<InputField>();
					inputUserAccount.first_name = uiInput.text;
					Debug.Log ("ZenmezaGui_UIAccountPage: inputFieldFirstNameObj: " + uiInput.text);
				}else{
					Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldFirstNameObj not found!");
				}

				if(inputFieldLastNameObj != null) {
					InputField uiInput = inputFieldLastNameObj.GetComponent<InputField>();
					inputUserAccount.last_name = uiInput.text;
					Debug.Log ("ZenmezaGui_UIAccountPage: inputFieldLastNameObj: " + uiInput.text);
				}else{
					Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldFirstNameObj not found!");
				}

				if(inputFieldEmailObj != null) {
					InputField uiInput = inputFieldEmailObj.GetComponent<InputField>();
					inputUserAccount.email = uiInput.text;
					Debug.Log ("ZenmezaGui_UIAccountPage: inputFieldEmailObj: " + uiInput.text);
				}else{
					Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldEmailObj not found!");
				}

				if(inputFieldCityObj != null) {
					InputField uiInput = inputFieldCityObj.GetComponent<InputField>();
					inputUserAccount.city = uiInput.text;
					Debug.Log ("ZenmezaGui_UIAccountPage: inputFieldCityObj: " + uiInput.text);
				}else{
					Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldCityObj not found!");
				}

				if(inputFieldZipObj != null) {
					InputField uiInput = inputFieldZipObj.GetComponent<InputField>();
					inputUserAccount.zipcode = uiInput.text;
					Debug.Log ("ZenmezaGui_UIAccountPage: inputFieldZipObj: " + uiInput.text);
				}else{
					Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldZipObj not found!");
				}

				updateUserAccount(inputUserAccount);
			});
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: updateInfoButtonObj is missing!");
		}

		//hide the panel at start until the user clicks to show it!
		if(accountPanelObj != null) {
			// Hiding comes last because every Find above would fail on children of an inactive
			// panel.
			accountPanelObj.SetActive(false);
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: accountPanelObj is null!");
		}
	}

	/// <summary>
	/// Walks up the transform parents, prepending each name, so Find can match the object from the
	/// scene root. Example: an object Canvas under the root object Menus returns /Menus/Canvas.
	/// </summary>
	public static string GetGameObjectPath(GameObject obj)
	{
		string path = "/" + obj.name;
		while (obj.transform.parent != null)
		{
			obj = obj.transform.parent.gameObject;
			path = "/" + obj.name + path;
		}
		return path;
	}

	/// <summary>
	/// The panel is activated before the refresh because the coroutine looks up the merge email
	/// field by name, and GameObject.Find skips inactive objects.
	/// </summary>
	public override void ShowAccountPage() {
		base.ShowAccountPage ();

		if(debugLevel > 0) {
			Debug.Log("ZenmezaGui_UIAccountPage: ShowAccountPage: ");
		}

		if(accountPanelObj != null) {
			accountPanelObj.SetActive(true);
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: ShowAccountPage: accountPanelObj is null!");
		}

		if(uiMenuPanel != null) {
			uiMenuPanel.ShowMenuPanel ();
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: ShowAccountPage: uiMenuPanel is null!");
		}

		//update deets
		Update_AccountPageData ();
	}

	/// <summary>
	/// Every account pushed in from outside triggers a redisplay. The coroutine still waits for
	/// Zenmeza's completion flag before writing anything.
	/// </summary>
	public override void setUserAccount(ZenmezaDataManager.UserAccount inputUserAccount) {
		base.setUserAccount (inputUserAccount);
		Update_AccountPageData ();
	}

	private void Update_AccountPageData () {
		StartCoroutine (Coroutine_Update_AccountPageData ());
	}

	/// <summary>
	/// The flag is checked immediately, so an already finished fetch fills the fields in the same
	/// frame. Otherwise it rechecks once a second, and if the flag never becomes true the fields
	/// are never filled.
	/// </summary>
	private IEnumerator Coroutine_Update_AccountPageData () {
		if(debugLevel > 0) {
			Debug.Log ("Coroutine Update_AccountPageData: start");
		}

		while(Zenmeza.getUserAccountComplete == false) {
			yield return new WaitForSeconds(1);

			if(debugLevel > 0) {
				Debug.Log ("Coroutine Update_AccountPageData: waiting for userAccount...");
			}
		}

		//update Zenmeza Points
		if(labelPointsObj != null) {
			Text uilabelPoints = labelPointsObj.GetComponent<Text>();
			// Example: a total_lp of 250 shows as "250 LP" here and as "Total Zenmeza Points: 250
			// LP" in the second label.
			uilabelPoints.text = userAccount.total_lp.ToString() + " LP";

			if(debugLevel > 0) {
				Debug.Log ("ZenmezaGui_UIAccountPage: Zenmeza Points: " + uilabelPoints.text);
			}
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: labelPointsObj not found!");
		}

		//update My Points
		if(labelMyPointsObj != null) {
			Text uilabelPoints = labelMyPointsObj.GetComponent<Text>();
			uilabelPoints.text = "Total Zenmeza Points: " + userAccount.total_lp.ToString() + " LP";

			if(debugLevel > 0) {
				Debug.Log ("ZenmezaGui_UIAccountPage: My Zenmeza Points: " + uilabelPoints.text);
			}
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: labelMyPointsObj not found!");
		}


		//update email for merge deets
		GameObject mergePointsEmailInputObj = GameObject.Find(accountPanelPath + "/ScrollView/MultiAccountPanel/AccountPanel/MergePointsEmailInputField");
		// This field is looked up on each refresh rather than cached, so it is found only while
		// the panel is active. All three conditions must hold, or only a warning is logged.
		if(mergePointsEmailInputObj != null && userAccount != null && userAccount.email != null) {
			InputField inputFieldEmail = mergePointsEmailInputObj.GetComponent<InputField>();
			inputFieldEmail.text = userAccount.email;

			Debug.Log ("ZenmezaGui_UIAccountPage: mergePointsEmailInputObj: " + inputFieldEmail.text);
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: mergePointsEmailInputObj not found!");
		}


		//update First name
		if(inputFieldFirstNameObj != null) {
			// A null account value leaves the field unchanged, so text already typed there stays.
			if(userAccount != null && userAccount.first_name != null) {
				InputField uiInput = inputFieldFirstNameObj.GetComponent<InputField>();
				uiInput.text = userAccount.first_name;

				Debug.Log ("ZenmezaGui_UIAccountPage: inputFieldFirstNameObj: " + uiInput.text);
			}
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldFirstNameObj not found!");
		}

		//update Last name
		if(inputFieldLastNameObj != null) {
			if(userAccount != null && userAccount.last_name != null) {
				InputField uiInput = inputFieldLastNameObj.GetComponent<InputField>();
				uiInput.text = userAccount.last_name;

				Debug.Log ("ZenmezaGui_UIAccountPage: inputFieldLastNameObj: " + uiInput.text);
			}
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldFirstNameObj not found!");
		}

		//update Email
		if(inputFieldEmailObj != null) {
			if(userAccount != null && userAccount.email != null) {
				InputField inputFieldEmail = inputFieldEmailObj.GetComponent<InputField>();
				inputFieldEmail.text = userAccount.email;

				Debug.Log ("ZenmezaGui_UIAccountPage: inputFieldEmailObj: " + inputFieldEmail.text);
			}
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldEmailObj not found!");
		}

		//update city
		if(inputFieldCityObj != null) {
			if(userAccount != null && userAccount.city != null) {
				InputField uiInput = inputFieldCityObj.GetComponent<InputField>();
				uiInput.text = userAccount.city;

				Debug.Log ("ZenmezaGui_UIAccountPage: inputFieldCityObj: " + uiInput.text);
			}
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldCityObj not found!");
		}

		//update zipcode
		if(inputFieldZipObj != null) {
			if(userAccount != null && userAccount.zipcode != null) {
				InputField uiInput = inputFieldZipObj.GetComponent<InputField>();
				uiInput.text = userAccount.zipcode;

				Debug.Log ("ZenmezaGui_UIAccountPage: inputFieldZipObj: " + uiInput.text);
			}
		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: inputFieldZipObj not found!");
		}
	}

	/// <summary>
	/// Passes the text shown in the merge email field's Text child to the base class's
	/// mergePointsUserEmail. Nothing is sent if that Text object was not found.
	/// </summary>
	public void MergePoints() {
		if(debugLevel > 0) {
			Debug.Log("ZenmezaGui_UIAccountPage: MergePoints");
		}

		if(mergePointsEmailObj != null) {
			Text uiText = mergePointsEmailObj.GetComponent<Text>();

			if(debugLevel > 0) {
				Debug.Log("ZenmezaGui_UIAccountPage: mergePointsEmailObj: " + uiText.text);
			}

			mergePointsUserEmail(uiText.text);

		}else{
			Debug.LogWarning("ZenmezaGui_UIAccountPage: mergePointsEmailObj not found!");
		}
	}

	/// <summary>
	/// Shows the message panel, rewires its close button, and sets the message text. The lookups
	/// below depend on accountPanelPath already being set by setMenuPanelCanvasObj.
	/// </summary>
	public override void updateMessage(string messageStr) {
		if(debugLevel > 0) {
			Debug.Log ("ZenmezaGui_UIAccountPage: updateMessage: " + messageStr);
		}

		if(messagePanelObj != null) {
			messagePanelObj.SetActive(true);
		}

		// Found after the panel is activated, since Find skips inactive objects. Listeners are
		// cleared so repeated messages attach only one close handler.
		GameObject closeMessageButtonObj = GameObject.Find(accountPanelPath + "/MessagePanel/CloseMessageButton");
		if(closeMessageButtonObj != null) {
			Button uiButton = closeMessageButtonObj.GetComponent<Button>();
			uiButton.onClick.RemoveAllListeners();
			uiButton.onClick.AddListener(()=>{
				if(debugLevel > 0) {
					Debug.Log("Button " + uiButton.name + " has been clicked!");
				}

				// The lambda captures the field itself, so clicking close hides whatever panel
				// messagePanelObj refers to at that moment.
				messagePanelObj.SetActive(false);
			});
		}

		GameObject messageTextObj = GameObject.Find (accountPanelPath + "/MessagePanel/MessageText");
		Text uiText = messageTextObj.GetComponent<Text> ();
		uiText.text = messageStr;
	}
}
