/*
 * Base MonoBehaviour for the account screen. Subclasses can override its virtual methods, which
 * here only log when debugLevel is above zero. mergePointsUserEmail and updateUserAccount pass
 * their input on to Zenmeza. The account and the error flags are static, so all instances and
 * outside code share one copy.
 */
using UnityEngine;

public class ZenmezaGui_BaseAccountPage : MonoBehaviour
{
		/// <summary>
		/// Starts at 1, so the base methods log by default.
		/// </summary>
		protected static int debugLevel = 1;

		public static ZenmezaDataManager.UserAccount userAccount;
		public static bool invalid_email = false;
		public static bool unknown_error = false;

		// Use this for initialization
		void Start ()
		{
		}
	
		// Update is called once per frame
		void Update ()
		{
		}

		public virtual void ShowAccountPage ()
		{
				if (debugLevel > 0) {
						Debug.Log ("ZenmezaGui_BaseAccountPage: ShowAccountPage: ");
				}
				
		}

		public virtual void HideAccountPage ()
		{
				if (debugLevel > 0) {
						Debug.Log ("ZenmezaGui_BaseAccountPage: HideAccountPage: ");
				}
				
		}

		public virtual void setUserAccount (ZenmezaDataManager.UserAccount inputUserAccount)
		{
				// Sets the static field, which replaces the account for every instance.
				userAccount = inputUserAccount;
		}

		public virtual void mergePointsUserEmail (string inputEmailStr)
		{
				if (debugLevel > 0) {
						Debug.Log ("ZenmezaGui_BaseAccountPage: mergePointsUserEmail: " + inputEmailStr);
				}
				Zenmeza.mergePoints (inputEmailStr);
		}

		public virtual void updateUserAccount (ZenmezaDataManager.UserAccount inputUserAccount)
		{
				if (debugLevel > 0) {
						Debug.Log ("ZenmezaGui_BaseAccountPage: updateUserAccount: " + inputUserAccount.email);
				}
				Zenmeza.updateUserAccount (inputUserAccount);
		}


		public virtual void updateMessage (string message)
		{
				if (debugLevel > 0) {
						Debug.Log ("ZenmezaGui_BaseAccountPage: updateMessage: " + message);
				}
		}

		public virtual void OnMergePointsButtonPressed ()
		{
				if (debugLevel > 0) {
						Debug.Log ("ZenmezaGui_BaseAccountPage: OnMergePointsButtonPressed");
				}
		}

		public virtual void OnUpdateAccountButtonPressed ()
		{
				if (debugLevel > 0) {
						Debug.Log ("ZenmezaGui_BaseAccountPage: OnUpdateButtonPressed");
				}
		}
}
