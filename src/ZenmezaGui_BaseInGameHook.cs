/*
 * Base MonoBehaviour for an in-game popup hook. Subclasses override startPopup and read the text
 * and background colours that the setters store. The colours are static fields, so a value set
 * through any instance or subclass applies to every hook.
 */
using UnityEngine;

public class ZenmezaGui_BaseInGameHook : MonoBehaviour {

	protected static int debugLevel = 0;

	protected static ZenmezaDataManager.Achievement popupAchievement = null;
	protected static Color textColor = Color.black;
	protected static Color backgroundColor = Color.white;

	// Use this for initialization
	public virtual void Start () {
		
	}
	
	// Update is called once per frame
	public virtual void Update () {
		
	}

	/// <summary>
	/// The base version only logs when debugLevel is above zero. It does not display the
	/// achievement.
	/// </summary>
	public virtual void startPopup(ZenmezaDataManager.Achievement ach) {
		if (debugLevel > 0) {
			Debug.Log ("ZenmezaGui_InGameHook: startPopup: ");
		}
	}

	public virtual void setBackgroundColor(Color inputBgColor) {
		if (debugLevel > 0) {
			Debug.Log ("ZenmezaGui_InGameHook: setBackgroundColor: " + inputBgColor.ToString());
		}

		backgroundColor = inputBgColor;
	}

	public virtual void setTextColor(Color inputTextColor) {
		if (debugLevel > 0) {
			Debug.Log ("ZenmezaGui_InGameHook: setTextColor: " + inputTextColor.ToString());
		}

		textColor = inputTextColor;
	}
}
