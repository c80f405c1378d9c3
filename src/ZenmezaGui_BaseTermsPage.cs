using UnityEngine;

public class ZenmezaGui_BaseTermsPage : MonoBehaviour {
	protected static int debugLevel = 1;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public virtual void ShowTermsPage() {
		if (debugLevel > 0) {
			Debug.Log ("ZenmezaGui_RewardsPage: ShowTermsPage: ");
		}
	}

	public virtual void HideTermsPage() {
		if (debugLevel > 0) {
			Debug.Log ("ZenmezaGui_RewardsPage: HideTermsPage: ");
		}
	}
}
